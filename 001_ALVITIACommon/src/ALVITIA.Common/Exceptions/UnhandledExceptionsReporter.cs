using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace ALVITIA.Common.Exceptions
{
    /// <summary>
    /// Статический класс, реализующий функции обработчика неперехваченных исключений
    /// </summary>
    public static class UnhandledExceptionsReporter
    {
        /// <summary>
        /// Определяет обработчик игнорируемых исключений
        /// </summary>
        /// <param name="exd">Описание ошибки, подлежащей сообщению</param>
        /// <returns>True, если исключение обработано. False в противном случае (исключение будет направлено в ExceptionReporter для отправки)</returns>
        public delegate bool IgnoredExceprionHandler(ExceptionDescription exd);

        #region PrivateFields
        /// <summary>
        /// Присваивает или получает значение "обработчики были установлены"
        /// </summary>
        private static bool _handlersSet;

        /// <summary>
        /// Словарь игнорируемых исключений
        /// </summary>
        private static readonly Dictionary<Type, IgnoredExceprionHandler> _ignoredExceptions = new Dictionary<Type, IgnoredExceprionHandler>();

        #endregion

        #region PublicProperties
        /// <summary>
        /// Получает или устанавливает признак регистрации обработчиков неперехваченных исключений
        /// </summary>
        public static bool ExceptionHandlersRegistred
        {
            get
            {
                return _handlersSet;
            }
            
            set
            {
                if(value)
                {
                    if(!_handlersSet)
                    {
                        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainExceptionHandler);
                        Application.ThreadException += new ThreadExceptionEventHandler(ApplicationThreadExceptionHandler);
                        _handlersSet = true;

                    }
                }
                else
                {
                    AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomainExceptionHandler);
                    Application.ThreadException -= new ThreadExceptionEventHandler(ApplicationThreadExceptionHandler);
                    _handlersSet = false;
                }
                
            }
        }

        
        #endregion

        #region PublicMethods
        /// <summary>
        /// Добавляет указанный тип исключения в словарь игнорирования. 
        /// Для указанного типа исключения не будет вызыватсья окно сообщения об ошибке, а будет вызван обработчик, определённый в параметре handler (если он указан) 
        /// </summary>
        /// <typeparam name="T">Тип игнорируемого исключения</typeparam>
        /// <param name="handler">Обработчик игнорируемого исключения</param>
        /// <remarks>Для указанного типа исключения не будет вызыватсья окно сообщения об ошибке, а будет вызван обработчик, определённый в параметре handler (если он указан)</remarks>
        public static void AddIgnoredException<T>(IgnoredExceprionHandler handler) where T : Exception
        {
            AddIgnoredException(typeof(T), handler);
        }
        /// <summary>
        /// Удаляет указанный тип исключения из словаря игнорирования. 
        /// Для указанного типа исключения будет вызыватсья окно сообщения об ошибке
        /// </summary>
        /// <typeparam name="T">Тип игнорируемого исключения</typeparam>
        public static void RemoveIgnoredException<T>() where T : Exception
        {
            RemoveIgnoredException(typeof(T));
        }
        /// <summary>
        /// Определяет находится ли указанный тип исключения в списке игнорируемых
        /// </summary>
        /// <typeparam name="T">Тип исключения для проверки</typeparam>
        /// <returns>True, если указанный тип исключения находится в списке игнорируемых, в противном случае - false</returns>
        public static bool IsIgnored<T>() where T : Exception
        {
            return IsIgnored(typeof(T));
        }

        /// <summary>
        /// Определяет находится ли указанный тип исключения в списке игнорируемых
        /// </summary>
        /// <param name="type">Тип исключения для проверки</param>
        /// <returns>True, если указанный тип исключения находится в списке игнорируемых, в противном случае - false</returns>
        public static bool IsIgnored(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            if(!type.IsSubclassOf(typeof(Exception)) && type!=typeof(Exception))
            {
                throw new ArgumentException("Тип " + type.FullName + " не является наследником System.Exception");
            }
            bool bOk = _ignoredExceptions.ContainsKey(type);
            
            if(!bOk)
            {
                foreach (Type tp in _ignoredExceptions.Keys)
                {
                    if (type.IsSubclassOf(tp))
                    {
                        bOk = true;
                        break;
                    }
                }
            }       
            return bOk;
        }

        /// <summary>
        /// Добавляет указанный тип исключения в словарь игнорирования. 
        /// Для указанного типа исключения не будет вызыватсья окно сообщения об ошибке, а будет вызван обработчик, определённый в параметре handler (если он указан) 
        /// </summary>
        /// <param name="type">Тип игнорируемого исключения</param>
        /// <param name="handler">Обработчик игнорируемого исключения</param>
        public static void AddIgnoredException(Type type, IgnoredExceprionHandler handler)
        {
            if (type == null) throw new ArgumentNullException("type");
            if (!_ignoredExceptions.ContainsKey(type))
            {
                _ignoredExceptions.Add(type, handler);
            }
            else
            {
                _ignoredExceptions[type] = handler;
            }
        }

        /// <summary>
        /// Удаляет указанный тип исключения из словаря игнорирования
        /// </summary>
        /// <param name="type">Тип игнорируемого исключения</param>
        public static void RemoveIgnoredException(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            if(_ignoredExceptions.ContainsKey(type))
                _ignoredExceptions.Remove(type);
        }

        #endregion

        #region PrivateMethods
        /// <summary>
        /// Выводит окно сообщения о неперехваченной ошибке
        /// </summary>
        /// <param name="exd">Описание ошибки, подлежащей сообщению</param>
        private static void DoReport(ExceptionDescription exd)
        {
            if (IsIgnored(exd.ExceptionObject.GetType()))
            {
                IgnoredExceprionHandler handler = GetIgnoredExceptionHandler(exd);
                if(handler == null || handler(exd))
                {
                    return;
                }
            }

            ExceptionReporter reporter = new ExceptionReporter(exd, true);
            using (ExceptionReportDialog erd = new ExceptionReportDialog(reporter, true))
            {
                erd.ShowDialog();
            }
        }

        /// <summary>
        /// Осуществляет поиск обработчика игнорированного исключения для указанного объекта ExceptionDescription
        /// </summary>
        /// <param name="exd">Исключение, для которого осуществляется поиск</param>
        /// <returns>Обработчик исключения, если он найден, в противном случае - null</returns>
        private static IgnoredExceprionHandler GetIgnoredExceptionHandler(ExceptionDescription exd)
        {
            Type exceptionType = exd.ExceptionObject.GetType();
            IgnoredExceprionHandler handler;
            if(!_ignoredExceptions.TryGetValue(exceptionType, out handler))
            {
                foreach (KeyValuePair<Type, IgnoredExceprionHandler> pair in _ignoredExceptions)
                {
                    if (exceptionType.IsSubclassOf(pair.Key))
                    {
                        handler = pair.Value;
                        break;
                    }
                }
            }
            return handler;
        }

        /// <summary>
        /// Вызывает окно сообщения о необработанной ошибке в случае, если исключение вызвано в потоке Application.ThreadException
        /// </summary>
        /// <param name="sender">Объект, сгенерировавший исключение</param>
        /// <param name="e">Аргументы события Application.ThreadException</param>
        private static void ApplicationThreadExceptionHandler(object sender, ThreadExceptionEventArgs e)
        {
            DoReport(new ExceptionDescription(sender,e.Exception, false, true));
        }

        /// <summary>
        /// Вызывает окно сообщения о необработанной ошибке в случае, если исключение вызвано в потоке CurrentDomain.UnhandledException
        /// </summary>
        /// <param name="sender">Объект, сгенерировавший исключение</param>
        /// <param name="e">Аргументы события CurrentDomain.UnhandledException</param>
        private static void CurrentDomainExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            DoReport(new ExceptionDescription(sender, e.ExceptionObject as Exception, e.IsTerminating, true));
        }

        #endregion


    }
}
