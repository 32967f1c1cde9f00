using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CommonLib.util;
using CommonLib;
using System.Xml;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CommonLib.components
{
    /// <summary>
    /// Панелька для введения настроек подключения к БД
    /// </summary>
    public partial class dbConnectionPanel : UserControl
    {
        public event EnablityDelegate Enablity = null;

        bool allow;
        TypeOfBase baseType;
        bool nt = false;

        /// <summary>
        /// Разрешить пользователю выбирать тип базы вручную
        /// </summary>
        [Category("_CommonLib"), Description("Переключает тип базы")]
        public bool AllowManualTypeChange { get { return allow; } set { allow = value; groupBox_типбазы.Enabled = allow; } }     
        /// <summary>
        /// Тип подключаемой базы данных
        /// </summary>
        [Category("_CommonLib"), Description("Переключает тип базы")]
        public TypeOfBase BaseType
        {
            get { return baseType; }
            set
            {
                baseType = value;
                if (baseType == TypeOfBase.SAO)
                {
                    groupBox2.Text = "Настройка подключения к БД (САО)";
                    rbSao.Checked = true;
                    rbSao_CheckedChanged(null, EventArgs.Empty);
                }
                else
                {
                    groupBox2.Text = "Настройка подключения к БД (СОЭД)";
                    rbSoed.Checked = true;
                    rbSoed_CheckedChanged(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// конструктор.
        /// </summary>
        public dbConnectionPanel()
        {
            InitializeComponent();

            AllowManualTypeChange = true;
            if (!DesignMode)
            {
            }

            baseType = TypeOfBase.SAO;
            groupBox2.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// генерирует событие Enablity
        /// </summary>
        private void setEnablyty(bool en)
        {
            if (Enablity != null)
                Enablity(en);
        }

        /// <summary>
        /// сильно устанавливает тип базы, запрещая пользователю выбор другого
        /// </summary>
        public void SetSaoStrongly()
        {
            baseType = TypeOfBase.SAO;
            groupBox_типбазы.Visible = false;
            lblTaxcode.Visible = tbTaxcode.Visible = true;
        }

        /// <summary>
        /// сильно устанавливает тип базы, запрещая пользователю выбор другого
        /// </summary>
        public void SetSoedStrongly()
        {
            baseType = TypeOfBase.SOED;
            groupBox_типбазы.Visible = false;
            lblTaxcode.Visible = tbTaxcode.Visible = false;
        }

        /// <summary>
        /// устанавливает кнопку "Проверить соединение" в состояние "активна/неактивна"
        /// </summary>
        public void SetCheckConnectionButtonEnable(bool en)
        {
            btnCheckConnection.Enabled = btnMakeConStr.Enabled = en;
        }

        /// <summary>
        /// Загружает свойства подключения из файла
        /// </summary>
        public void Load()
        {
            try
            {
                if (!File.Exists(Path.Combine(Application.StartupPath, "settings.xml")))
                {
                    return;
                }


                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(Application.StartupPath, "settings.xml"));

                XmlNode root = doc.DocumentElement.SelectSingleNode("connStr");

                readFieldsFromXml(root);
            }
            catch (Exception er)
            {
                RennefenLogger.error("dbConnectionPanel: " + er.ToString());
            }

        }

        /// <summary>
        /// чтение свойств настроек из XML-файла
        /// </summary>
        /// <param name="node"></param>
        protected virtual void readFieldsFromXml(XmlNode node)
        {
            Host = XmlUtils.ReadAttr(node, "host");
            Login = XmlUtils.ReadAttr(node, "login");
            Password = XmlUtils.ReadAttr(node, "password");
            // пароль хранится зашифрованным для текущего пользователя; в файле старого вида он открыт
            try { Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Password), null, DataProtectionScope.CurrentUser)); }
            catch (Exception) { }
            Taxcode = XmlUtils.ReadAttr(node, "taxcode");
        }

        /// <summary>
        /// Сохраняет свойства подключения в файл
        /// </summary>
        public void Save()
        {
            using (XmlTextWriter w = XmlUtils.CreateXmlWriter())
            {
                w.WriteStartElement("connStr");
                writeFields(w);
                w.WriteEndElement();
                XmlUtils.FinishXmlWriter(w);
            }
        }

        /// <summary>
        /// запись свойств настроек в XML
        /// </summary>
        /// <param name="w"></param>
        protected virtual void writeFields(XmlTextWriter w)
        {
            w.WriteAttributeString("host", Host);
            w.WriteAttributeString("login", Login);
            w.WriteAttributeString("password", Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(Password), null, DataProtectionScope.CurrentUser)));
            w.WriteAttributeString("taxcode", Taxcode);
        }

        /// <summary>
        /// Адрес хоста
        /// </summary>
        public string Host
        {
            get { return tbHost.Text.Trim(); }
            set { tbHost.Text = value; }
        }

        /// <summary>
        /// Логин
        /// </summary>
        public string Login
        {
            get { return tbLogin.Text.Trim(); }
            set { tbLogin.Text = value; }
        }

        /// <summary>
        /// Пароль
        /// </summary>
        public string Password
        {
            get { return tbPassword.Text.Trim(); }
            set { tbPassword.Text = value; }
        }

        public string Taxcode
        {
            get { return tbTaxcode.Text.Trim(); }
            set { tbTaxcode.Text = value; }
        }

        /// <summary>
        /// Строка подключения
        /// </summary>
        public string ConnectionString
        {
            get { return tbConnectionString.Text.Trim(); }
        }

        /// <summary>
        /// Нажатие кнопки "Проверить подключение"
        /// </summary>
        private void btnCheckConnection_Click(object sender, EventArgs e)
        {
            log("проверяем подключение к базе...");
            DBUtils.ConnectionString = ConnectionString;
            DBUtils.InitFactory(MyDBType.SQL);
            Cursor = Cursors.WaitCursor;

            if (DBUtils.CheckConnection())
            {
                Cursor = Cursors.Default;
                string s = "Соединение успешно установлено.";
                Dialog.Tell(s, false);
                log(s);
                setEnablyty(true);
            }
            else
            {
                Cursor = Cursors.Default;
                string s = "Не удалось установить соединение с БД. Возможно, неправильно задано доменное имя сервера, логин или пароль. Подробности см. в логе";
                Dialog.Tell(s, false);
                log(s);
                setEnablyty(false);
            }
        }

        private void rbSao_CheckedChanged(object sender, EventArgs e)
        {
            baseType = TypeOfBase.SAO;
            lblTaxcode.Enabled = tbTaxcode.Enabled = true;
            tbConnectionString.Text = "";
            btnCheckConnection.Enabled = false;
            setEnablyty(false);
        }

        private void rbSoed_CheckedChanged(object sender, EventArgs e)
        {
            baseType = TypeOfBase.SOED;
            lblTaxcode.Enabled = tbTaxcode.Enabled = false;
            tbConnectionString.Text = "";
            btnCheckConnection.Enabled = false;
            setEnablyty(false);
        }


        /// <summary>
        /// логирует информационное сообщение
        /// </summary>
        /// <param name="s"></param>
        private void log(string s)
        {
            RennefenLogger.info(s);

        }

        /// <summary>
        /// логирует ошибочное сообщение
        /// </summary>
        /// <param name="s"></param>
        private void logerr(string s)
        {
            RennefenLogger.error(s);
        }

        protected virtual string getDBName()
        {
            if (baseType == TypeOfBase.SAO)
                return "imns" + Taxcode;
            else
                return "PostServer";
        }

        /// <summary>
        /// Собирает строку подключения
        /// </summary>
        private void compose()
        {
            log("Собираем строку подключения...");

            bool fieldsEntered;
            if (baseType == TypeOfBase.SAO)
                fieldsEntered = (Host.Length != 0 && Login.Length != 0 && Password.Length != 0) && Taxcode.Length != 0;
            else
                fieldsEntered = (Host.Length != 0 && Login.Length != 0 && Password.Length != 0);

            if (!fieldsEntered)
            {
                string s = "Для сборки строки подключения все поля должны быть заполнены!";
                Dialog.Tell(s, false);
                log(s);
                setEnablyty(false);
            }
            else
            {
                string s = string.Format("data source={0}; user id={1}; password={2}; initial catalog={3};", Host, Login, Password, getDBName());
                tbConnectionString.Text = s;
                btnCheckConnection.Enabled = true;
            }
        }

        /// <summary>
        /// Нажатие кнопки "Собрать строку подключения"
        /// </summary>
        protected void btnMakeConStr_Click(object sender, EventArgs e)
        {
            compose();
        }

        private void tbIP_TextChanged(object sender, EventArgs e)
        {
            setEnablyty(false);
        }

        private void tbLogin_TextChanged(object sender, EventArgs e)
        {
            setEnablyty(false);
        }

        private void tbPassword_TextChanged(object sender, EventArgs e)
        {
            setEnablyty(false);
        }

        private void tbTaxcode_TextChanged(object sender, EventArgs e)
        {
            setEnablyty(false);
        }

        private void tbConnectionString_TextChanged(object sender, EventArgs e)
        {
            setEnablyty(false);
        }

        /// <summary>
        /// Возвращает строковое представление свойств подключения
        /// </summary>
        public string GetTrickyPropsString()
        {
            string s = String.Join("|", new string[] { Host, Login, Password, Taxcode });
            return s;
        }

        /// <summary>
        /// Устанавливает свойства подключения по строковому представлению
        /// </summary>
        public void SetPropsFromTrickyString(string s)
        {
            try
            {
                string[] arr = s.Split('|');

                Host = arr[0];
                Login = arr[1];
                Password = arr[2];
                Taxcode = arr[3];
            }
            catch { }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (nt)
            {
                tbConnectionString.Text = "";
                tbLogin.Enabled = true;
                tbPassword.Enabled = true;
                tbHost.Enabled = true;
                tbTaxcode.Enabled = true;
                nt = false;
                linkLabel1.Text = "NT - аутентификация (включить)";
                btnCheckConnection.Enabled = false;
            }
            else
            {
                string s = "data source=localhost; Integrated Security=SSPI; Persist Security Info=False;Initial Catalog=" + getDBName();
                tbConnectionString.Text = s;
                tbLogin.Enabled = false;
                tbPassword.Enabled = false;
                tbHost.Enabled = false;
                tbTaxcode.Enabled = false;
                nt = true;
                linkLabel1.Text = "NT - аутентификация (отключить)";
                btnCheckConnection.Enabled = true;
            }
        }

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox1.Checked)
            {

            }
        }
    }
}
