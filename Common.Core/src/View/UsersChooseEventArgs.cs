/*
 * Event data that exposes the very ObservableCollection of users it was given, not a copy.
 */
using System;
using System.Collections.ObjectModel;
using Common.Core.Model;

namespace Common.Core.View
{
    public class UsersChooseEventArgs : EventArgs
    {
        public ObservableCollection<User> Users { get; }

        public UsersChooseEventArgs(ObservableCollection<User> users)
        {
            Users = users;
        }
    }
}
