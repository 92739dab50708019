/*
 * Exercises the app's master password over a sync of two Google calendars and a sync whose Outlook
 * calendar has no password. Setting a password changes the stored site passwords, and syncs and
 * connections still work. Changing the password keeps working, and removing it restores the plain
 * values. Wrong current passwords are refused without side effects, and a reset disables syncs and
 * blanks the passwords.
 */
using Mitano.Model;
using Xunit;

namespace Mitano.Tests
{
    public class PasswordTests : TestData
    {
        App app;
        Sync sync;
        Sync noPassword;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from freshly seeded
        /// accounts and an App with no password.
        /// </summary>
        public PasswordTests()
        {
            Seed("google.xml", "<google><account email='alice@mail.example' password='a1'/><account email='bob@mail.example' password='b1'/></google>");
            app = new App();
            sync = NewSync(Google("alice@mail.example", "a1"), Google("bob@mail.example", "b1"), SyncDirection.LeftToRight);
            app.Syncs.Add(sync);
            noPassword = new Sync { Cal1 = new CalendarOutlook { Server = "local", Account = "alice" } };
            app.Syncs.Add(noPassword);
            app.BuildCompleted(true);
        }

        [Fact]
        public void SetChangeAndRemoveKeepTheSitePasswordsUsable()
        {
            // With no password set, an empty current password is accepted, and the stored Google
            // password then no longer reads as the plain value.
            Assert.True(app.SetPassword("", "m1"));
            Assert.NotEqual("a1", sync.Cal1.Password);
            Assert.Equal("(Succeeded) No changes required", Run(sync));
            Seed("outlook.xml", "<outlook/>");
            // The calendar with no password must still connect after a password is set, once its
            // data file exists.
            Assert.True(noPassword.Cal1.Connect());

            Assert.True(app.SetPassword("m1", "m2"));
            Assert.True(app.ValidatePassword("m2"));
            Assert.Equal("(Succeeded) No changes required", Run(sync));

            Assert.True(app.RemovePassword("m2"));
            Assert.False(app.Options.HasPassword);
            Assert.Equal("a1", sync.Cal1.Password);
            Assert.Equal("b1", sync.Cal2.Password);
            // A null password stays null through set and remove, with no empty string or encrypted
            // value left in its place.
            Assert.Null(noPassword.Cal1.Password);
            Assert.Null(noPassword.Cal2.Password);
        }

        [Fact]
        public void AWrongCurrentPasswordIsRefused()
        {
            app.SetPassword("", "m1");
            string stored = sync.Cal1.Password;
            Assert.False(app.ValidatePassword("wrong"));
            Assert.False(app.SetPassword("wrong", "m2"));
            Assert.False(app.RemovePassword("wrong"));
            Assert.True(app.Options.HasPassword);
            // The refused calls leave the encrypted site password exactly as it was.
            Assert.Equal(stored, sync.Cal1.Password);
        }

        [Fact]
        public void ResetDisablesSyncsAndClearsSitePasswords()
        {
            app.SetPassword("", "m1");
            Assert.True(app.RemovePasswordAndReset());
            Assert.False(app.Options.HasPassword);
            Assert.False(sync.Enabled);
            // A reset blanks the site passwords to empty strings instead of restoring the plain
            // values.
            Assert.Equal("", sync.Cal1.Password);
            Assert.Equal("", sync.Cal2.Password);
        }
    }
}
