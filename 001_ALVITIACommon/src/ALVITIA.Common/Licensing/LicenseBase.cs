using System;
using System.Text;

namespace ALVITIA.Common.Licensing
{
    /// <summary>
    /// Предоставляет обертку вокруг AppItf.dll, обеспечивает работу с лицензией
    /// </summary>
    public abstract class LicenseBase : IDisposable
    {
        protected static readonly DateTime _baseDate = new DateTime(2000, 1, 1);
        private Option _options;
        private DateTime _endDate = _baseDate;
        private readonly Int32 _applicationID;

        /// <param name="applicationID">идентификатор приложения в системе лицензирования</param>
        public LicenseBase(Int32 applicationID)
        {
            _applicationID = applicationID;
            Init();

            EndDate = GetEndDate(); // Прочитать срок действия
            Options = GetOptions(); // Прочитать опции
            KeyId = GetKeyId();

            SetDefinitionProvider(DefaultDefinitionProvider);
        }

        protected GetTextDefinition GetDefinition;

        // AppId программы
        public Int32 ApplicationID
        {
            get { return _applicationID; }
        }
        
        // Id ключа
        public Int32 KeyId { get; protected set; }

        // Дата на которую задан период действия ключа
        public DateTime? EndDate
        {
            get
            {
                return _endDate != _baseDate ? _endDate : (DateTime?)null;
            }
            protected set { _endDate = value ?? _baseDate; }
        }

        // Опции лицензии
        public Option Options
        {
            get { return _options; }

            protected set { _options = value; }
        }

        // Статус лицензии
        public LicenseStatus Status
        {
            get { return GetStatus(); }
        }

        /// <summary>
        /// Настраивает генерацию текстового описания лицензии
        /// </summary>
        /// <exception cref="ArgumentNullException">provider должен быть указан</exception>
        public void SetDefinitionProvider(GetTextDefinition provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            GetDefinition = provider;
        }

        public override string ToString()
        {
            return GetDefinition(this);
        }

        protected virtual String DefaultDefinitionProvider(LicenseBase licence)
        {
            // Если ключа нет
            var status = licence.GetStatus();
            if (status == LicenseStatus.KeyNotFoundOrError
                || status == LicenseStatus.NotFound
                )
                return ALVITIA.Common.Properties.Resources.LicenseBase_LicenseInfoIsNotPresent;

            // Если ключ есть, то рисуем описание ключа

            var sb = new StringBuilder();

            // Если F1 - ДРМ
            if ((licence.Options & Option.F1) == Option.F1)
                sb.AppendLine(ALVITIA.Common.Properties.Resources.LicenseBase_DRM);
            else // Иначе - ОРМ
                sb.AppendLine(ALVITIA.Common.Properties.Resources.LicenseBase_ORM);

            if (!licence.EndDate.HasValue)
            {
                sb.AppendLine(ALVITIA.Common.Properties.Resources.LicenseBase_NoEndDate);
            }
            else
            {
                sb.AppendFormat(ALVITIA.Common.Properties.Resources.LicenseBase_EndDateFormat, licence.EndDate);
            }

            return sb.ToString();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Free();
        }

        #endregion

        /// <summary>
        /// Инициирует работу лицензии
        /// </summary>
        protected abstract void Init();

        /// <summary>
        /// Освобождает ресурсы
        /// </summary>
        protected abstract void Free();

        /// <summary>
        /// Получает состояние лицензии
        /// </summary>
        protected abstract LicenseStatus GetStatus();

        /// <summary>
        /// Получает опции
        /// </summary>
        protected abstract Option GetOptions();

        /// <summary>
        /// Получает дату окончания действия лицензии
        /// </summary>
        protected abstract DateTime GetEndDate();

        /// <summary>
        /// Запрашивает лицензию для ключа
        /// </summary>
        public abstract void GetQuery();

        /// <summary>
        /// Обновляет свойства лицензии новыми данными
        /// </summary>
        public abstract void Update();

        /// <summary>
        /// Получает код лицензии
        /// </summary>
        protected abstract Int32 GetKeyId();

        public delegate String GetTextDefinition(LicenseBase licence);
    }
}
