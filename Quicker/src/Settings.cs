/*
 * Keeps a hotkey setting (a key name plus Shift, Ctrl, Alt and Grayback flags) and an account name
 * with its password, and stores them as two XML files in a folder under the user's roaming
 * application data. The constructor picks that folder and creates it if needed. save and load each
 * handle the config file first and then the account file. The password is written through
 * DPLib.DataProtection.protect and read back through unprotect, and an MD5 hex digest of the
 * account name is kept in HashKey whenever an account is saved or loaded.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Security.Cryptography;

namespace Quicker
{
    public class Settings
    {
        /// <summary>
        /// The save and load methods share these element names and compare them case-sensitively,
        /// so renaming one makes the matching value in existing files unreadable.
        /// </summary>
        private const string ElemConfigRoot = "Configs";
        private const string ElemKey = "Key";
        private const string ElemShift = "Shift";
        private const string ElemCtrl = "Ctrl";
        private const string ElemAlt = "Alt";
        private const string ElemGrayback = "Grayback";

        private const string ElemAcountRoot = "Acounts";
        private const string ElemAcount = "Acount";
        private const string ElemPassword = "Password";

        private string Key_;
        public string Key
        {
            get { return Key_; }
            set { Key_ = value; }
        }

        private bool Shift_;
        public bool Shift
        {
            get { return Shift_; }
            set { Shift_ = value; }
        }

        private bool Ctrl_;
        public bool Ctrl
        {
            get { return Ctrl_; }
            set { Ctrl_ = value; }
        }

        private bool Grayback_;
        public bool Grayback
        {
            get { return Grayback_; }
            set { Grayback_ = value; }
        }

        private bool Alt_;
        public bool Alt
        {
            get { return Alt_; }
            set { Alt_ = value; }
        }

        private string Acount_;
        public string Acount
        {
            get { return Acount_; }
            set { Acount_ = value; }
        }
        private string Password_;
        public string Password
        {
            get { return Password_; }
            set { Password_ = value; }
        }
        /// <summary>
        /// The setter stores the uppercase hex MD5 of its input rather than the input itself, so
        /// the stored value is always 32 characters long.
        /// </summary>
        private string HashKey_="";
        private string HashKey
        {
            get { return HashKey_;}
            set{
                // Encoding.ASCII turns every non-ASCII character into '?', so names that differ
                // only in such characters give the same hash. A null value throws here.
                var byteArray = System.Text.Encoding.ASCII.GetBytes(value);

                var hash = new MD5CryptoServiceProvider().ComputeHash(byteArray);
                int i;
                StringBuilder sb = new StringBuilder(hash.Length);
                for (i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                HashKey_ = sb.ToString();
                }
        }
        /// <summary>
        /// Both file names are relative and are joined to RootPath on every read or write, so
        /// changing them before a save or load redirects it.
        /// </summary>
        public string ConfigFile = "config.xml";
        public string RootPath;
        public string SystemName;
        public string AcountFile = "ac.xml";

        public Settings(string systemName)
        {
            // systemName becomes a subfolder of the roaming AppData folder, and CreateDirectory
            // also creates any missing parent folders.
            this.RootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), systemName);
            if (!Directory.Exists(this.RootPath))
            {
                Directory.CreateDirectory(this.RootPath);
            }
        }

        public void save()
        {
            this.saveConfig();
            this.saveAcount();
        }
        public void saveConfig()
        {
            // The writer creates or truncates the file, so each save replaces the whole previous
            // config.
            var x = new XmlTextWriter(Path.Combine(this.RootPath, this.ConfigFile), System.Text.Encoding.UTF8);
            x.Formatting = Formatting.Indented;

            x.WriteStartDocument(true);
            x.WriteStartElement(Settings.ElemConfigRoot);

            x.WriteElementString(Settings.ElemKey, this.Key);
            // bool.ToString writes "True" or "False", and bool.TryParse accepts these ignoring
            // case when loadConfig reads them back.
            x.WriteElementString(Settings.ElemShift, this.Shift.ToString());
            x.WriteElementString(Settings.ElemCtrl, this.Ctrl.ToString());
            x.WriteElementString(Settings.ElemAlt, this.Alt.ToString());
            x.WriteElementString(Settings.ElemGrayback, this.Grayback.ToString());

            x.WriteEndElement();
            x.WriteEndDocument();

            x.Close();
        }
        public void saveAcount()
        {
            // This runs before the file is opened, so a null Acount throws without touching the
            // existing account file.
            this.HashKey = this.Acount;
            var x = new XmlTextWriter(Path.Combine(this.RootPath, this.AcountFile), System.Text.Encoding.UTF8);
            x.Formatting = Formatting.Indented;

            x.WriteStartDocument(true);
            x.WriteStartElement(Settings.ElemAcountRoot);
            x.WriteElementString(Settings.ElemAcount, this.Acount.ToString());

            DPLib.DataProtection dp = new DPLib.DataProtection();
            // A null Password throws here, after the file has already been truncated and partly
            // written.
            x.WriteElementString(Settings.ElemPassword, dp.protect(this.Password.ToString()));

            x.WriteEndElement();
            x.WriteEndDocument();

            x.Close();
        }

        public void load()
        {
            this.loadConfig();
            this.loadAcount();
        }
        public void loadConfig()
        {
            if (!File.Exists(Path.Combine(this.RootPath, this.ConfigFile)))
            {
                // These defaults apply only when the file is missing. If the file exists but an
                // element is absent, Shift and Ctrl fall back to false instead.
                this.Key = "Q";
                this.Shift = true;
                this.Ctrl = true;
                this.Alt = false;
                this.Grayback = false;
            }
            else
            {
                var x = new XmlTextReader(Path.Combine(this.RootPath, this.ConfigFile));
                // Without a resolver, the reader does not fetch any external DTDs or entities that
                // the file refers to.
                x.XmlResolver = null;

                string strKey = "";
                string strShift = "";
                string strCtrl = "";
                string strAlt = "";
                string strGrayback = "";

                // Values count only inside a Configs element. A Key that appears outside it is
                // ignored.
                bool IsTarget = false;

                while (x.Read())
                {
                    if (x.NodeType == XmlNodeType.Element)
                    {
                        if (x.LocalName.Equals(Settings.ElemConfigRoot))
                        {
                            IsTarget = true;
                            continue;
                        }
                        if (IsTarget)
                        {
                            if (x.LocalName.Equals(Settings.ElemKey))
                            {
                                // ReadString returns the element's text and leaves the reader on
                                // its end tag. If an element appears more than once, its last
                                // value wins.
                                strKey = x.ReadString();
                                continue;
                            }
                            if (x.LocalName.Equals(Settings.ElemShift))
                            {
                                strShift = x.ReadString();
                                continue;
                            }
                            if (x.LocalName.Equals(Settings.ElemCtrl))
                            {
                                strCtrl = x.ReadString();
                                continue;
                            }
                            if (x.LocalName.Equals(Settings.ElemAlt))
                            {
                                strAlt = x.ReadString();
                                continue;
                            }
                            if (x.LocalName.Equals(Settings.ElemGrayback))
                            {
                                strGrayback = x.ReadString();
                                continue;
                            }
                        }
                    }
                    if (x.NodeType == XmlNodeType.EndElement)
                    {
                        if (x.LocalName.Equals(Settings.ElemConfigRoot))
                        {
                            // Example: a file containing only <Key>W</Key> gives Key W with all
                            // four flags false, and a Shift value of "yes" also reads as false.
                            // Reading stops at the first closing root, and if that tag never
                            // appears the properties keep their previous values.
                            this.Key = strKey != "" ? strKey : "Q";
                            this.Shift = bool.TryParse(strShift, out _) ? bool.Parse(strShift) : false;
                            this.Ctrl = bool.TryParse(strCtrl, out _) ? bool.Parse(strCtrl) : false;
                            this.Alt = bool.TryParse(strAlt, out _) ? bool.Parse(strAlt) : false;
                            this.Grayback = bool.TryParse(strGrayback, out _) ? bool.Parse(strGrayback) : false;
                            IsTarget = false;
                            break;
                        }
                    }
                }
                x.Close();
            }
        }
        public void loadAcount()
        {
            if (!File.Exists(Path.Combine(this.RootPath, this.AcountFile)))
            {
                // If the file is missing, Acount and Password keep whatever values they had, which
                // is null on a new instance.
                return;
            }
            var x = new XmlTextReader(Path.Combine(this.RootPath, this.AcountFile));
            x.XmlResolver = null;

            string strAcount = "";
            string strPassword = "";

            bool IsTarget = false;

            while (x.Read())
            {
                if (x.NodeType == XmlNodeType.Element)
                {
                    if (x.LocalName.Equals(Settings.ElemAcountRoot))
                    {
                        IsTarget = true;
                        continue;
                    }
                    if (IsTarget)
                    {
                        if (x.LocalName.Equals(Settings.ElemAcount))
                        {
                            strAcount = x.ReadString();
                            // HashKey is refreshed as soon as the name is read, even if the root
                            // element never closes and Acount is therefore never assigned.
                            HashKey = strAcount;
                            continue;
                        }
                        if (x.LocalName.Equals(Settings.ElemPassword))
                        {
                            DPLib.DataProtection dp = new DPLib.DataProtection();
                            // The stored text is unprotected as it is read, so Password holds the
                            // plain value after a load.
                            strPassword = dp.unprotect(x.ReadString());
                            continue;
                        }
                    }
                }
                if (x.NodeType == XmlNodeType.EndElement)
                {
                    if (x.LocalName.Equals(Settings.ElemAcountRoot))
                    {
                        // The properties change only when the closing root tag is reached, so a
                        // truncated file leaves them untouched.
                        this.Acount = strAcount;
                        this.Password = strPassword;
                        IsTarget = false;
                        break;
                    }
                }
            }
            x.Close();
        }
    }
}
