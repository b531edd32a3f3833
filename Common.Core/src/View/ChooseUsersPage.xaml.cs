/*
 * Lets the user pick several users, through an autocomplete token box or by tapping rows in a
 * list, and returns the picks to the caller before closing. The constructor wraps each user in a
 * selectable view model, marks the passed-in selections, and fills the filtered list. Token edits,
 * typed text and row taps all write back into ViewModel.SelectedObjects and each user's IsSelected
 * flag. Done reads the autocomplete's selection, converts it back to users, raises OnUsersChoosed
 * and pops the page.
 */
using Common.Core.ViewModel;
using Syncfusion.SfAutoComplete.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Core.Model;
using Common.Core.Tools;
using SelectionChangedEventArgs = Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs;
using ValueChangedEventArgs = Syncfusion.SfAutoComplete.XForms.ValueChangedEventArgs;
using Common.Core.Properties;

namespace Common.Core.View
{
    public class ChooseUsersPageXaml : BaseContentPage<ChooseUsersViewModel>
    {
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseUsersPage : ChooseUsersPageXaml
    {
        /// <summary>
        /// Raised from usersChoosed just before the page pops, with new User objects built by
        /// ToUser from the chosen view models.
        /// </summary>
        public event EventHandler<UsersChooseEventArgs> OnUsersChoosed;

        public ChooseUsersPage(ObservableCollectionFast<User> users, ObservableCollection<User> selectedItems, string title = null, string placeholder = null)
        {
            InitializeComponent();

            ToolbarItem saveButton = new ToolbarItem { Text = Properties.Resources.Done };
            if (Device.RuntimePlatform == Device.iOS)
            {
                saveButton.Priority = -1;
            }
            saveButton.Clicked += onDoneClicked;
            ToolbarItems.Add(saveButton);

            autoComplete.Focus();

            foreach (User user in users)
            {
                ViewModel.AllUsers.Add(new UserSelectableViewModel(user));
            }

            if (selectedItems != null)
            {
                foreach (var selectedUser in selectedItems)
                {
                    if (selectedUser != null)
                    {
                        // Matching is by Id, so the caller's User instances need not be the same
                        // objects as those in users; null entries are skipped and entries with no
                        // matching Id are dropped.
                        var foundUser = ViewModel.AllUsers.FirstOrDefault(u => u.Id == selectedUser.Id);
                        if (foundUser != null)
                        {
                            foundUser.IsSelected = true;
                            ViewModel.SelectedObjects.Add(foundUser);
                        }
                    }
                }
            }

            // The visible list starts out holding every user, unfiltered.
            ViewModel.FilteredUsers.Reset(ViewModel.AllUsers);
            ViewModel.Title = string.IsNullOrEmpty(title) ? Properties.Resources.ChooseUser : title;
            ViewModel.Placeholder = string.IsNullOrEmpty(placeholder) ? Properties.Resources.NotSpecifiedM : placeholder;

            autoComplete.TokenSettings = new TokenSettings{FontSize = 12};
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            autoComplete.Focus();
            // The binding is set here, after the constructor has already filled SelectedObjects,
            // so the pre-selected users appear as tokens once the page loads.
            autoComplete.SetBinding(SfAutoComplete.SelectedItemProperty, nameof(ViewModel.SelectedObjects));
        }

        private void onSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Value != null && ViewModel.SelectedObjects != null)
            {
                var newCollection = e.Value as List<object>;

                if (newCollection != null)
                {
                    // Every flag is cleared before the new token list is walked, so a user whose
                    // token was removed ends up unchecked in the list.
                    foreach (var user in ViewModel.AllUsers)
                    {
                        user.IsSelected = false;
                    }

                    var usersList = new ObservableCollection<object>();

                    foreach (var newObject in newCollection)
                    {
                        var selectedUser = newObject as UserSelectableViewModel;
                        usersList.Add(selectedUser);

                        var findUser = ViewModel.AllUsers.FirstOrDefault(u => u.Id == selectedUser?.Id);
                        if (findUser != null)
                        {
                            findUser.IsSelected = true;
                        }
                    }

                    ViewModel.SelectedObjects = usersList;
                    // Passing an empty string to FilterUsers refreshes the list without a text
                    // filter, so the changed check states are shown.
                    ViewModel.FilterUsers(string.Empty);
                }
            }
        }

        private void onDoneClicked(object sender, EventArgs e)
        {
            usersChoosed();
        }

        private async void usersChoosed()
        {
            // A null selection means nothing was chosen and yields an empty result rather than an
            // exception.
            var resultList = autoComplete.SelectedItem == null ? new ObservableCollection<object>() : (ObservableCollection<object>)autoComplete.SelectedItem;
            var coll = new ObservableCollection<User>();
            foreach (UserSelectableViewModel item in resultList)
            {
                coll.Add(item.ToUser());
            }

            OnUsersChoosed?.Invoke(this, new UsersChooseEventArgs(coll));

            // Subscribers run synchronously inside Invoke, so they see the result before the page
            // is removed.
            await Navigation.PopAsync();
        }

        void AutoComplete_OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Each change to the typed text narrows the list below the box.
            ViewModel.FilterUsers(e.Value);
        }

        private void OnUserSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                if (e.SelectedItem is UserSelectableViewModel model)
                {
                    // The current selection is copied so that SelectedObjects is later given a new
                    // collection instead of one mutated in place.
                    var newSelected = new ObservableCollection<object>(ViewModel.SelectedObjects ?? new ObservableCollection<object>());

                    // A tap toggles the user: tapping an already selected row removes it from the
                    // selection.
                    model.IsSelected = !model.IsSelected;

                    if (model.IsSelected)
                    {
                        newSelected.Add(model);
                    }
                    else
                    {
                        newSelected.Remove(model);
                    }

                    autoComplete.Text = string.Empty;
                    ViewModel.FilterUsers(string.Empty);


                    // An empty selection is stored as null; usersChoosed treats null as an empty
                    // result.
                    if (newSelected.Count == 0)
                    {
                        ViewModel.SelectedObjects = null;
                    }
                    else
                    {
                        ViewModel.SelectedObjects = new ObservableCollection<object>(newSelected);
                    }
                }
            }

            // Clearing the list's selection lets the same row be tapped again to toggle it back.
            usersListView.SelectedItem = null;
        }

    }
}
