/*
 * Asks for the master password: the current one, which the app checks when one exists, and a new
 * one typed twice. ShowDialog(App, AllowReset) stores the app that ok_Click validates against, so
 * it is the call to use; after OK, the caller reads CurrentPassword and NewPassword. Cancel closes
 * the dialog with Cancel, and the forgotten-password link, after a Yes, closes it with Retry and
 * leaves the removal to the caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mitano.Forms
{
    public class FormMasterPassword : Form
    {
        System.ComponentModel.IContainer components;

        Label label1;
        Label label2;
        Label label3;
        TextBox textBox1;
        TextBox textBox2;
        TextBox textBox3;
        Button ok;
        private Button cancel;
        private LinkLabel linkLabel1;

        Model.App app;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enter presses ok through AcceptButton, and Esc presses cancel, whose Cancel result
        /// closes the dialog. ok has no result of its own, so ok_Click decides.
        /// </summary>
        void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.ok = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(93, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Current Password:";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(129, 10);
            this.textBox1.Name = "textBox1";
            this.textBox1.PasswordChar = '*';
            this.textBox1.Size = new System.Drawing.Size(189, 20);
            this.textBox1.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 39);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(81, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "New Password:";
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(129, 36);
            this.textBox2.Name = "textBox2";
            this.textBox2.PasswordChar = '*';
            this.textBox2.Size = new System.Drawing.Size(189, 20);
            this.textBox2.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 65);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(94, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Confirm Password:";
            // 
            // textBox3
            // 
            this.textBox3.Location = new System.Drawing.Point(129, 62);
            this.textBox3.Name = "textBox3";
            this.textBox3.PasswordChar = '*';
            this.textBox3.Size = new System.Drawing.Size(189, 20);
            this.textBox3.TabIndex = 5;
            // 
            // ok
            // 
            this.ok.Location = new System.Drawing.Point(100, 118);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 23);
            this.ok.TabIndex = 6;
            this.ok.Text = "&OK";
            this.ok.UseVisualStyleBackColor = true;
            this.ok.Click += new System.EventHandler(this.ok_Click);
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Location = new System.Drawing.Point(187, 118);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.TabIndex = 7;
            this.cancel.Text = "&Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(16, 93);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(106, 13);
            this.linkLabel1.TabIndex = 8;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Forgotten password?";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // FormMasterPassword
            // 
            this.AcceptButton = this.ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(363, 153);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.ok);
            this.Controls.Add(this.textBox3);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.Name = "FormMasterPassword";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Master Password";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public string CurrentPassword
        {
            get { return textBox1.Text; }
        }

        public string NewPassword
        {
            get { return textBox2.Text; }
        }

        public FormMasterPassword()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The current password is asked for only when the app has one; AllowReset offers the
        /// "Forgotten password?" link, whose choice returns Retry.
        /// </summary>
        public DialogResult ShowDialog(Model.App App, bool AllowReset)
        {
            app = App;
            // With no password yet, the current-password box is disabled and ok_Click skips that
            // check.
            textBox1.Enabled = app.Options.HasPassword;
            linkLabel1.Visible = AllowReset && app.Options.HasPassword;
            return base.ShowDialog();
        }

        private void ok_Click(object sender, EventArgs e)
        {
            // Clearing the result keeps the dialog open after a mismatch or a wrong password.
            DialogResult = DialogResult.None;
            // Two empty new-password boxes count as a match.
            if (textBox2.Text != textBox3.Text)
            {
                MessageBox.Show("The new passwords do not match");
                textBox3.SelectAll();
            }
            else if (app.Options.HasPassword && !app.ValidatePassword(textBox1.Text))
            {
                MessageBox.Show("Incorrect password");
                textBox1.SelectAll();
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Answering No keeps the dialog open.
            if (MessageBox.Show("If you have forgotten the password, click \"Yes\" below. This will remove the password, but also disable all syncs and clear all sensitive information like site passwords.\n\nAre you sure you want to remove the Master Password?", "Remove Master Password", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            DialogResult = DialogResult.Retry;
            Close();
        }
    }
}
