/*
 * A modal dialog that asks for the master password and closes with OK only once the App it was
 * shown with accepts the typed text. Its link offers to give up a forgotten password and closes
 * with Retry after a Yes confirmation. The App must be passed through ShowDialog(App), since the
 * OK handler validates against it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mitano.Forms
{
    public class FormAskPassword : Form
    {
        System.ComponentModel.IContainer components;

        Label label1;
        TextBox textBox1;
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


        void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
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
            this.label1.Size = new System.Drawing.Size(91, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Master Password:";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(129, 10);
            this.textBox1.Name = "textBox1";
            this.textBox1.PasswordChar = '*';
            this.textBox1.Size = new System.Drawing.Size(189, 20);
            this.textBox1.TabIndex = 1;
            // 
            // ok
            // 
            this.ok.Location = new System.Drawing.Point(100, 92);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 23);
            this.ok.TabIndex = 2;
            this.ok.Text = "&OK";
            this.ok.UseVisualStyleBackColor = true;
            this.ok.Click += new System.EventHandler(this.ok_Click);
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Location = new System.Drawing.Point(187, 92);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.TabIndex = 3;
            this.cancel.Text = "&Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(16, 51);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(106, 13);
            this.linkLabel1.TabIndex = 4;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Forgotten password?";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // FormAskPassword
            // 
            this.AcceptButton = this.ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(363, 127);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.ok);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.Name = "FormAskPassword";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enter Master Password";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public string CurrentPassword
        {
            get { return textBox1.Text; }
        }

        public FormAskPassword()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Use this overload rather than the inherited ShowDialog, because ok_Click reads the
        /// stored App to validate the password.
        /// </summary>
        public DialogResult ShowDialog(Model.App App)
        {
            app = App;
            return base.ShowDialog();
        }

        private void ok_Click(object sender, EventArgs e)
        {
            // The OK button has no DialogResult of its own, so setting None first keeps the form
            // open after a wrong password. Only the OK assignment below closes it.
            DialogResult = DialogResult.None;
            if (!app.ValidatePassword(textBox1.Text))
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
            if (MessageBox.Show("If you have forgotten the password, click \"Yes\" below. This will remove the password, but also disable all syncs and clear all sensitive information like site passwords.\n\nAre you sure you want to remove the Master Password?", "Remove Master Password", MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }

            // Retry lets a caller tell the forgotten-password choice apart from OK and Cancel.
            // RemovePasswordDialog in App treats it like Cancel and returns false.
            DialogResult = DialogResult.Retry;
            Close();
        }

    }
}
