/*
 * Keeps the application's settings and master password and serves as an IEncryptionProvider for
 * encrypting and decrypting text. Only an MD5 hash of the master password is persisted; the
 * password itself and the Encryption object exist only in memory after ValidatePassword or
 * SetPassword succeeds. Encrypt and Decrypt pass text through unchanged while no hash is set, so
 * one of those two calls has to run after a hash is loaded and before any encrypt or decrypt.
 */
using System;
using System.Collections.Generic;
using Mitano.Common;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Mitano.Model
{
    public class Options : AppBase, IEncryptionProvider
    {
        private string masterPassword = null;
        private Guid Id;
        private string hash;
        /// <summary>
        /// Default of 60 matches the DefaultValue on SyncInterval.
        /// </summary>
        private int syncInterval = 60;

        Encryption encryption;

        /// <summary>
        /// The serialized form carries only the hash, so loading it does not restore the password
        /// or the encryption object.
        /// </summary>
        [Browsable(false), XmlAttribute]
        public string MasterPasswordHash { get { return hash; } set { hash = value; } }
        [XmlAttribute, DefaultValue("c:\\Debug.xml")]
        public string DebugFile { get; set; }
        [XmlAttribute, DefaultValue(true)]
        public bool CheckForNewVersion { get; set; }
        [XmlAttribute, DefaultValue(false)]
        public bool UseManualEvents { get; set; }
        [XmlAttribute, DefaultValue(0)]
        public int HourFrom { get; set; }
        [XmlAttribute, DefaultValue(0)]
        public int HourTo { get; set; }

        public Options()
            : base()
        {
            // The constructor sets the same values as the DefaultValue attributes, so settings
            // left out of the XML because they equal the default come back the same on load.
            DebugFile = "c:\\Debug.xml";
            Id = Guid.NewGuid();
            CheckForNewVersion = true;
        }

        public override AppBase CopyTo(AppBase Destination)
        {
            Options options = (Options)base.CopyTo(Destination);

            // The in-memory password and encryption object are not copied, so a copy with a hash
            // set needs ValidatePassword before it can encrypt or decrypt.
            options.MasterPasswordHash = MasterPasswordHash;
            options.DebugFile = DebugFile;
            options.CheckForNewVersion = CheckForNewVersion;
            options.UseManualEvents = UseManualEvents;
            options.HourFrom = HourFrom;
            options.HourTo = HourTo;
            options.SyncInterval = SyncInterval;

            return options;
        }

        #region password and encryption

        public bool ValidatePassword(string Test)
        {
            // A wrong password leaves the current password and encryption object untouched.
            if (GetMd5Hash(Test) != MasterPasswordHash)
            {
                return false;
            }

            masterPassword = Test;
            setEncryption();
            return true;
        }
        public bool HasPassword
        {
            get
            {
                return !String.IsNullOrEmpty(MasterPasswordHash);
            }
        }
        
        [XmlAttribute, DefaultValue(60)]
        public int SyncInterval
        {
            get
            {
                return syncInterval;
            }
            set
            {
                // Only 1 to 9999 is accepted; any other value such as 0 or 10000 is ignored and
                // the previous interval stays.
                if (value > 0 && value < 10000)
                    syncInterval = value;
            }
        }

        public bool SetPassword(string CurrentPassword, string NewPassword)
        {
            // if masterhash is null, setting password is ok
            // if matches masterhash, setting password is ok
            if (String.IsNullOrEmpty(MasterPasswordHash) || GetMd5Hash(CurrentPassword) == MasterPasswordHash)
            {
                masterPassword = NewPassword;
                setEncryption();
                // The hash is taken from the new password, so the next ValidatePassword must use
                // NewPassword.
                MasterPasswordHash = GetMd5Hash(masterPassword);
                return true;
            }

            return false;
        }
        // not exposed - use SetPassword to remove password
        internal void RemovePassword()
        {
            // Only the hash is cleared; Encrypt and Decrypt then return text unchanged because
            // HasPassword is false.
            MasterPasswordHash = null;
        }

        private void setEncryption()
        {
            encryption = new Encryption(masterPassword, "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256);
        }

        // return md5 hash of string
        public string GetMd5Hash(string str)
        {
            return Encryption.GetMd5Hash(str);
        }

        // encrypt string
        public string Encrypt(string Text)
        {
            // Null or empty text and a missing hash both return the input as it is.
            if (!HasPassword || String.IsNullOrEmpty(Text))
                return Text;

            return encryption.Encrypt(Text);
        }

        // decrypt value
        public string Decrypt(string Text)
        {
            if (!HasPassword || String.IsNullOrEmpty(Text))
                return Text;

            return encryption.Decrypt(Text);
        }

        #endregion
    }
}
