using System;
using System.Globalization;
using System.Text;
using System.Threading;
using ALVITIA.Common.Mail;
using ALVITIA.Common.Properties;

namespace ALVITIA.Common.Licensing
{
    /// <summary>
    /// Класс реализует систему защиты ПО.
    /// Объект класса выполняет проверку доступа к функциям ПО и возможность запуска.
    /// Класс состоит из статических методов и полей и обладает свойством синглетона.
    /// </summary>
    public static class Guard
    {
        // генератор лицензий
        private static ILicenseCreator _creator;

        // лицензия, внутри которой обеспечивается нужный для приложения уровень лицензирования
        private static LicenseBase _license;

        // идентификатор данного приложения (приложение уникально по этому идентификатору)
        private static int _applicationId;

        // промежуток времени между проверками
        private static int _checkTime;

        // для фоновой проверки
        private static Timer _checkTimer;
        private static readonly object _syncRoot = new object();

        // делегат, функция для получения описания для лицензии
        private static LicenseBase.GetTextDefinition _getTextDefinition;
        public delegate void ApplicationExit();
        private static string _licenseDetails = Resources.Guard_LicenseDataNotPresentForNow;


        /// <summary>
        /// Проверяет наличие ошибок в работе и истечение времени лицензии.
        /// Если обнаружены ошибки, происходит закрытие приложения.
        /// </summary>
        /// <param name="state">Состояние таймера.</param>
        private static void Check(object state)
        {
            if (_checkTimer != null)
            {
                _checkTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }

            if (_license == null)
            {
                _license = _creator.CreateLicense(_applicationId);
                if (_getTextDefinition != null)
                    _license.SetDefinitionProvider(_getTextDefinition);
            }

            lock (_syncRoot)
            {
                UpdateLicenseInfo(_license);
                if (LicenseStatus != LicenseStatus.OK && LicenseStatus != LicenseStatus.Demo)
                {
                    LicenseDialog dialog = new LicenseDialog();

                    dialog.ShowDialog();

                    if (LicenseStatus == LicenseStatus.KeyNotFoundOrError)
                    {
                        _license.Dispose();
                        _license = _creator.CreateLicense(_applicationId);
                        if (_getTextDefinition != null)
                            _license.SetDefinitionProvider(_getTextDefinition);
                        
                    }
                    UpdateLicenseInfo(_license);
                    if (LicenseStatus != LicenseStatus.OK &&
                        LicenseStatus != LicenseStatus.Demo)
                    {
                        OnApplicationExit();
                        System.Windows.Forms.Application.Exit();
                    }
                }
            }
            if (_checkTimer != null)
            {
                _checkTimer.Change(_checkTime, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Возвращает кодовое сообщение для статуса.
        /// </summary>
        /// <param name="status">Статус лицензии.</param>
        /// <returns>Кодовое сообщение для статуса.</returns>
        private static string GetMessage(LicenseStatus status)
        {
            switch (status)
            {
                case LicenseStatus.KeyNotFoundOrError:
                    return Resources.Guard_KeyNotFound;
                case LicenseStatus.DateEnd:
                    return Resources.Guard_LicenseDateEnd;
                case LicenseStatus.DateRollback:
                    return Resources.Guard_LicenseDateRollback;
                case LicenseStatus.NotFound:
                    return Resources.Guard_LicenseNotFound;
                case LicenseStatus.TooMuchInstances:
                    return Resources.Guard_MaximumAppInstances;
                default:
                    return Resources.Guard_UnknownStatus;
            }
        }

        /// <summary>
        /// Описание лицензии.
        /// </summary>
        public static string LicenseDescription
        {
            get { return _licenseDetails; }
        }

        private static Option _licenseOptions;

        /// <summary>
        /// Функции/опции присутствующие в лицензии.
        /// </summary>
        public static Option LicenseOptions
        {
            get { return _licenseOptions; }
        }

        private static DateTime? _licenseEndDate;

        /// <summary>
        /// Дата окончания действия лицензии.
        /// </summary>
        public static DateTime? LicenseEndDate
        {
            get { return _licenseEndDate; }
        }

        private static LicenseStatus _licenseStatus;

        /// <summary>
        /// Статус лицензии.
        /// </summary>
        public static LicenseStatus LicenseStatus
        {
            get { return _licenseStatus; }
        }

        /// <summary>
        /// Показывает, производится ли лицензирование.
        /// </summary>
        public static bool IsPresent
        {
            get { return _license != null; }
        }

        /// <summary>
        /// Кодовое сообщение для статуса.
        /// </summary>
        public static string Message
        {
            get { return GetMessage(LicenseStatus); }
        }

        /// <summary>
        /// Индентификатор приложения
        /// </summary>
        public static int ApplicationId
        {
            get { return _applicationId; }
        }

        public static int KeyId { get; private set; }

        /// <summary>
        /// Запускает систему лицензирования с заданным интервалом проверки.
        /// Фоновая проверка.
        /// </summary>
        /// <param name="creator">Генератор лицензии.</param>
        /// <param name="applicationID">Индентификатор приложения.</param>
        /// <param name="getTextDefinition">Функция для получения описания лицензии.</param>
        public static void Start(ILicenseCreator creator, int applicationID, LicenseBase.GetTextDefinition getTextDefinition)
        {
            _creator = creator;
            _applicationId = applicationID;
            _getTextDefinition = getTextDefinition;

            Random rnd = new Random();
            _checkTime = 180000 + rnd.Next(120000, 240000);

            _checkTimer = new Timer(Check, null, 30000, Timeout.Infinite);
        }

        /// <summary>
        /// Запускает систему лицензирования.
        /// Фоновая проверка.
        /// </summary>
        /// <param name="creator">Генератор лицензии.</param>
        /// <param name="applicationID">Индентификатор приложения.</param>
        public static void Start(ILicenseCreator creator, int applicationID)
        {
            Start(creator, applicationID, null);
        }

        /// <summary>
        /// Запускает систему лицензирования.
        /// Разовая проверка.
        /// </summary>
        /// <param name="creator">Генератор лицензии.</param>
        /// <param name="applicationID">Индентификатор приложения.</param>
        /// <param name="getTextDefinition">Функция для получения описания лицензии.</param>
        public static void Check(ILicenseCreator creator, int applicationID, LicenseBase.GetTextDefinition getTextDefinition)
        {
            _creator = creator;
            _applicationId = applicationID;
            _getTextDefinition = getTextDefinition;
            Check();
        }

        /// <summary>
        /// Запускает систему лицензирования.
        /// Разовая проверка.
        /// </summary>
        /// <param name="creator">Генератор лицензии.</param>
        /// <param name="applicationID">Индентификатор приложения.</param>
        public static void Check(ILicenseCreator creator, int applicationID)
        {
            Check(creator, applicationID, null);
        }

        /// <summary>
        /// Запускает систему лицензирования.
        /// Разовая проверка. (Проверку можно запустить только после Start.)
        /// </summary>
        public static void Check()
        {
            if (_creator == null) throw new InvalidOperationException(Resources.Guard_LicenseCreatorNotSet);
            if (_applicationId == 0) throw new InvalidOperationException(Resources.Guard_ApplicationIdNotSet);
            if (_checkTimer != null) throw new InvalidOperationException(Resources.Guard_BackgroundCheckingIsRun);

            Check(null);
        }

        /// <summary>
        /// Обновляет информацию о лицензии.
        /// </summary>
        /// <param name="license">Лицензия.</param>
        private static void UpdateLicenseInfo(LicenseBase license)
        {
            _licenseOptions = license.Options;
            _licenseStatus = license.Status;
            _licenseEndDate = license.EndDate;
            _licenseDetails = license.ToString();

            KeyId = license.KeyId;
        }

        /// <summary>
        /// Получает запрос на обновление лицензии.
        /// </summary>
        public static void GetQuery()
        {
            lock (_syncRoot)
            {
                _license.GetQuery();
            }
        }

        /// <summary>
        /// Получает ключ лицензии.
        /// </summary>
        public static void Update()
        {
            lock (_syncRoot)
            {
                _license.Update();
            }
        }

        public static event ApplicationExit ApplicationExitEvent;

        private static void OnApplicationExit()
        {
            if (ApplicationExitEvent != null)
                ApplicationExitEvent();
        }

        private static string GetDomainName()
        {
            try
            {
                return Environment.UserDomainName;
            }
            catch
            {
                return "N/A";
            }
        }

        public static bool Notify(string caption, string additional)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                if (IsPresent)
                {
                    sb.AppendLine("Licence info");
                    sb.AppendFormat("KeyId={4}\r\nAppId = {0}\r\nEndDate = {1}\r\nOptions = {2}\r\nStatus = {3}\r\n",
                        _applicationId, LicenseEndDate, LicenseOptions, LicenseStatus, KeyId);
                }
                TimeZone localZone = TimeZone.CurrentTimeZone;
                DateTime currentDate = DateTime.Now;

                sb.AppendLine();
                sb.AppendLine("Time info");
                sb.AppendFormat("time = {0} UTC {1}\r\n", currentDate, localZone.GetUtcOffset(currentDate));

                sb.AppendLine();
                sb.AppendLine("PC info");
                sb.AppendFormat("pcName = {0}, userName = {1}, domainName = {2}\r\n",
                    Environment.MachineName, Environment.UserName, GetDomainName());

                sb.AppendLine();
                sb.AppendLine("Culture info");
                CultureHelper.GetCultureDescription(CultureInfo.CurrentCulture, sb);

                sb.AppendLine();
                sb.Append(additional);

                var msg = sb.ToString();

                EmailHelper emailHelper = new EmailHelper();
                bool result = emailHelper.Send("license-reports@mail.example", caption, msg);
                return result;
            }
            catch
            {
                return false;
            }
        }
    }
}
