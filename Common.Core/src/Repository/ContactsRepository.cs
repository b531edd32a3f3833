/*
 * Turns contacts into requests to a web service and returns the refreshed contact list that the
 * service sends back. Each contact is sent as a dictionary holding only its UserId and Hash.
 * Overloads that take plain id or login strings wrap each one in a new Contact and then delegate
 * to the Contact-list overload. The obsolete pair calls DESKTOP.GETUSERS. The current pair calls
 * GETUSERSINFO and adds a SAVEINCONTENT flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core.Model;

namespace Common.Core.Repository
{
    public class ContactsRepository
    {
        #region Old

        /// <summary>
        /// Обновление информации о контактах
        /// </summary>
        /// <param name="contacts">Контакты</param>
        /// <param name="byLogin">true - поиск по логину</param>
        /// <returns>Список контактов с именем, или должностью или аватаром</returns>
        [Obsolete("Метод вызывает устаревший расчет. Пожалуйста используйте Update Contacts")]
        public static Task<List<Contact>> UpdateContactsInfo(List<Contact> contacts, bool byLogin)
        {
            return WebServiceHelper.Execute<List<Contact>>(DESKTOP_GETUSERS,
                new
                {
                    USERLIST = toDictionary(contacts),
                    BYLOGIN = byLogin
                });
        }

        /// <summary>
        /// Обновление информации о контактах
        /// </summary>
        /// <param name="contactsIds">Список логинов или Id</param>
        /// <param name="byLogin">true - поиск по логину</param>
        /// <returns>Список контактов с именем, или должностью или аватаром</returns>
        [Obsolete("Метод вызывает устаревший расчет. Пожалуйста используйте Update Contacts")]
        public static Task<List<Contact>> UpdateContactsInfo(List<string> contactsIds, bool byLogin)
        {
            // Each string becomes a Contact through its single-argument constructor, so ids keep
            // their order, duplicates are kept, and a null list throws before any request is made.
            var contacts = new List<Contact>();
            foreach (var id in contactsIds)
            {
                contacts.Add(new Contact(id));
            }
            return UpdateContactsInfo(contacts, byLogin);
        }

        #endregion

        /// <summary>
        /// saveInContent defaults to false here. The string overload below has no default, so
        /// callers passing ids must give it explicitly.
        /// </summary>
        public static Task<List<Contact>> UpdateContacts(List<Contact> contacts, bool byLogin, bool saveInContent = false)
        {
            // Apart from the operation name, this request differs from the obsolete one only by
            // the extra SAVEINCONTENT flag.
            return WebServiceHelper.Execute<List<Contact>>(GETUSERSINFO,
                new
                {
                    USERLIST = toDictionary(contacts),
                    BYLOGIN = byLogin,
                    SAVEINCONTENT = saveInContent
                });
        }
    

        public static Task<List<Contact>> UpdateContacts(List<string> contactsIds, bool byLogin, bool saveInContent)
        {
            var contacts = new List<Contact>();
            foreach (var id in contactsIds)
            {
                contacts.Add(new Contact(id));
            }
            return UpdateContacts(contacts, byLogin, saveInContent);
        }

        #region Private

        private const string DESKTOP_GETUSERS = "DESKTOP.GETUSERS";
        private const string GETUSERSINFO = "GETUSERSINFO";

        /// <summary>
        /// Конвертирует список контактов в список словарей
        /// </summary>
        /// <param name="contacts">Список контактов</param>
        /// <returns>Список словарей</returns>
        private static List<Dictionary<string, string>> toDictionary(IEnumerable<Contact> contacts)
        {
            var ret = new List<Dictionary<string, string>>();
            foreach (Contact cont in contacts)
            {
                // Only UserId and Hash are sent. Any other Contact data is left out of the
                // request, and either value may go through as null.
                ret.Add(new Dictionary<string, string>
                {
                    {"USERID", cont.UserId},
                    {"HASH", cont.Hash}
                });
            }
            return ret;
        }

        #endregion
    }
}
