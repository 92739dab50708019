/*
 * Root of the XML settings, holding the syncs, options and events, and owner of the master
 * password flow. The constructor and BuildCompleted point the static EncryptionProvider at the
 * current Options. BuildCompleted also hooks the alert of each sync, both loaded and later added,
 * so it is raised again through SyncAlert. The password methods keep the calendar passwords in
 * step with the master password: SetPassword first decrypts them under any old password through
 * RemovePassword, then encrypts them under the new one. The dialog methods wrap these steps with
 * forms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Mitano.Common;

namespace Mitano.Model
{
    [Serializable]
    [XmlRoot("CalendarSync")]
    public class App : AppBase
    {
        static Loggers log = LogManager.GetLoggers();

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Mitano.Common.ListWithEvents<Sync> Syncs { get; set; }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Mitano.Model.Options Options { get; set; }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Mitano.Model.Events Events { get; set; }

        #region alerts

        /// <summary>
        /// Backing delegate for SyncAlert; sync_SyncAlert raises it whenever any hooked sync
        /// alerts.
        /// </summary>
        SyncAlertEventHandler SyncAlertEvent;
        public event SyncAlertEventHandler SyncAlert
        {
            add { SyncAlertEvent += value; }
            remove { SyncAlertEvent -= value; }
        }

        SyncAlertEventHandler ReminderAlertEvent;
        public event SyncAlertEventHandler ReminderAlert
        {
            add { ReminderAlertEvent+= value; }
            remove { ReminderAlertEvent-= value; }
        }

        #endregion

        /// <summary>
        /// Static, so whichever App was built or loaded last supplies the provider for all code
        /// reading App.EncryptionProvider.
        /// </summary>
        static IEncryptionProvider encryptionProvider;
        public static IEncryptionProvider EncryptionProvider
        {
            get { return encryptionProvider;  }
        }
        
        public App(): base()
        {
            Options = new Mitano.Model.Options();
            Syncs = new ListWithEvents<Sync>();
            Events = new Mitano.Model.Events();

            encryptionProvider = Options;
        }

        public override void BuildCompleted(bool IsNew)
        {
            // XmlSerializer replaced the constructor's Options with the loaded ones.
            encryptionProvider = Options;
            foreach (Sync sync in Syncs)
            {
                setSyncDetails(sync);
            }
            // These handlers are attached after the loop, so loaded syncs are hooked once by the
            // loop and later ones by the events. Calling BuildCompleted twice would hook each sync
            // twice and raise each of its alerts twice.
            Syncs.ItemAdded += new System.EventHandler<Mitano.Common.ListItemEventArgs>(Syncs_ItemAdded);
            Syncs.RangeAdded += new System.EventHandler<Mitano.Common.ListRangeEventArgs>(Syncs_RangeAdded);
        }

        /// <summary>
        /// The event gives the added block as a start and a count. For example, StartIndex 3 and
        /// Count 2 hook Syncs[3] and Syncs[4].
        /// </summary>
        void Syncs_RangeAdded(object sender, ListRangeEventArgs e)
        {
            for (int i=0; i<e.Count; i++)
            {
                setSyncDetails(Syncs[e.StartIndex+i]);
            }
        }

        void Syncs_ItemAdded(object sender, ListItemEventArgs e)
        {
            setSyncDetails(Syncs[e.ItemIndex]);
        }

        private void setSyncDetails(Sync sync)
        {
            sync.SyncAlert += new SyncAlertEventHandler(sync_SyncAlert);
        }

        /// <summary>
        /// Passes on the original sender, so subscribers see which Sync alerted rather than the
        /// App.
        /// </summary>
        void sync_SyncAlert(object sender, SyncAlertEventArgs e)
        {
            if (SyncAlertEvent != null)
                SyncAlertEvent(sender, e);
        }

        public override AppBase CopyTo(AppBase Destination)
        {
            return base.CopyTo(Destination);
        }

        /// <summary>
        /// Starts every sync in list order; whether each Start waits for its sync to finish depends
        /// on Sync.
        /// </summary>
        public void SyncAll()
        {
            foreach (Model.Sync sync in Syncs)
            {
                sync.Start();
            }
        }

        #region validate password
        
        public bool ValidatePassword(string Test)
        {
            return Options.ValidatePassword(Test);
        }
    
        /// <summary>
        /// With a password already set, RemovePassword validates the current one and turns every
        /// calendar password back to plain text, so the loop below encrypts plain text under the
        /// new password. If Options.SetPassword then fails, the method returns false with the old
        /// password already removed and the calendar passwords left plain.
        /// </summary>
        public bool SetPassword(string CurrentPassword, string NewPassword)
        {
            if (Options.HasPassword)
                if (!RemovePassword(CurrentPassword))
                    return false;

            //can't remove it, or can't set it
            if (!Options.SetPassword(CurrentPassword, NewPassword))
                return false;

            //set passwords
            foreach (Sync sync in Syncs)
            {
                // Each sync has two calendars, and both passwords are encrypted by Options, which
                // now holds the new password.
                sync.Cal1.Password = Options.Encrypt(sync.Cal1.Password);
                sync.Cal2.Password = Options.Encrypt(sync.Cal2.Password);
            }

            return true;
        }

        /// <summary>
        /// Validation comes first, so a wrong password changes nothing. Decrypting runs while
        /// Options still holds the password, and only then is the password cleared.
        /// </summary>
        public bool RemovePassword(string CurrentPassword)
        {
            //can't validate password
            if (!Options.ValidatePassword(CurrentPassword))
                return false;

            //set passwords
            foreach (Sync sync in Syncs)
            {
                sync.Cal1.Password = Options.Decrypt(sync.Cal1.Password);
                sync.Cal2.Password = Options.Decrypt(sync.Cal2.Password);
            }

            Options.RemovePassword();

            return true;
        }

        /// <summary>
        /// The forgotten-password path: nothing is validated. Every sync is disabled and its
        /// calendar passwords are emptied instead of decrypted. The result is always true.
        /// </summary>
        public bool RemovePasswordAndReset()
        {
            foreach (Model.Sync sync in Syncs)
            {
                sync.Enabled = false;
                sync.Cal1.Password = "";
                sync.Cal2.Password = "";
            }

            Options.RemovePassword();
            return true;
        }

        #endregion

        #region Dialog

        /// <summary>
        /// A Cancel result returns false and OK sets the new password. Any other result from
        /// FormMasterPassword is taken as the forgotten-password choice and resets everything.
        /// </summary>
        public bool SetPasswordDialog()
        {
            Mitano.Forms.FormMasterPassword form = new Mitano.Forms.FormMasterPassword();
            if (form.ShowDialog(this, true) == System.Windows.Forms.DialogResult.Cancel)
                return false;
            
            if (form.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                return SetPassword(form.CurrentPassword, form.NewPassword);
            }
            else
            {
                return RemovePasswordAndReset();
            }
        }

        /// <summary>
        /// Only OK leads on, and the form has already validated the password that RemovePassword
        /// checks again. The Retry from the forgotten-password link ends here with false.
        /// </summary>
        public bool RemovePasswordDialog()
        {
            Mitano.Forms.FormAskPassword form = new Mitano.Forms.FormAskPassword();
            if (form.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
                return false;

            return RemovePassword(form.CurrentPassword);
        }

        /// <summary>
        /// Unlike SetPasswordDialog, this shows FormMasterPassword with false, and only an OK
        /// result goes on to SetPassword.
        /// </summary>
        public bool ChangePasswordDialog()
        {
            Mitano.Forms.FormMasterPassword form = new Mitano.Forms.FormMasterPassword();
            
            if (form.ShowDialog(this, false) != System.Windows.Forms.DialogResult.OK)
                return false;

            return SetPassword(form.CurrentPassword, form.NewPassword);
        }

        #endregion
    }
}
