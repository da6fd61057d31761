using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ALVITIA.Common.OneInstance
{
    /// <summary>
    /// Класс позволяет проверить, запущена ли программа в одном экземпляре и при необходимости активизировать первый экземпляр фронтальным окном
    /// </summary>
    public static class CheckOneInstance
    {
        #region Winapi

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        
        [DllImport("User32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        private const int SwRestore = 9;

        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("User32.dll")]
        private static extern bool EnumWindows(EnumWindowProc ewp, int processID);

        private delegate bool EnumWindowProc(IntPtr hWnd, int lParam);

        [DllImport("User32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int pProcessID);
        #endregion

        private static Mutex _mutex;

        /// <summary>
        /// Безопасно получает главный модуль указанного процесса
        /// </summary>
        /// <param name="p">Процесс для получения главного модуля</param>
        /// <returns>Главный модуль указанного процесса</returns>
        /// <exception cref="InvalidOperationException">Файл модуля процесса не был найден</exception>
        private static ProcessModule SafeGetModule(Process p)
        {
            ProcessModule module = p.MainModule;
            if (module == null)
            {
                throw new InvalidOperationException("Невозможно получить главный модуль процесса");
            }
            
            return module;
        }
        
        /// <summary>
        /// Безопасно получает главный модуль текущего процесса
        /// </summary>
        /// <returns>Главный модуль текущего процесса</returns>
        /// <exception cref="InvalidOperationException">Файл модуля процесса не был найден</exception>
        private static ProcessModule SafeGetModule()
        {
            return SafeGetModule(Process.GetCurrentProcess());
        }

        /// <summary>
        /// Проверяет, существует ли другой запущенный экземпляр с тем же именем модуля (без учёта путей к файлам). Опционально разворачивает предыдущее окно и переводит фокус на него.
        /// </summary>
        /// <param name="activateFirstInstance">Активировать окно другого экземпляра программы, если он уже запущен</param>
        /// <returns>True, если другой экземпляр существует. В противном случае - false.</returns>
        /// <exception cref="InvalidOperationException">Файл модуля процесса не был найден</exception>
        public static bool IsInstanceExist(bool activateFirstInstance)
        {
            string curName = SafeGetModule().ModuleName;
            curName = Path.GetFileNameWithoutExtension(curName);
            return IsInstanceExist(activateFirstInstance, curName.ToLower(), false);
        }

        /// <summary>
        /// Проверяет, существует ли другой запущенный экземпляр, использующий мьютекс с указанным именем. Опционально разворачивает предыдущее окно и переводит фокус на него.
        /// </summary>
        /// <param name="activateFirstInstance">Активировать окно другого экземпляра программы, если он уже запущен</param>
        /// <param name="uniqueMutexName">Имя, которое будет использоваться для мьютекса</param>
        /// <param name="checkPath">Дополнительно проверить путь к исполняемому файлу</param>
        /// <returns>True, если другой экземпляр существует. В противном случае - false.</returns>
        /// <exception cref="InvalidOperationException">Файл модуля процесса не был найден</exception>
        public static bool IsInstanceExist(bool activateFirstInstance, string uniqueMutexName, bool checkPath)
        {           
            {
                bool createdNew;
                Mutex oldMutex = _mutex;
                _mutex = new Mutex(false, uniqueMutexName, out createdNew);
                if(oldMutex != null) oldMutex.Close();
                if (!createdNew)
                {
                    if (activateFirstInstance)
                    {
                        string curName = SafeGetModule().ModuleName;
                        curName = Path.GetFileNameWithoutExtension(curName);

                        string path = null;
                        int curID;
                        {
                            Process cp = Process.GetCurrentProcess();
                            path = SafeGetModule(cp).FileName;
                            curID = cp.Id;
                        }

                        // Перебираем все процессы с таким именем, кроме текущего
                        foreach (Process p in Process.GetProcessesByName(curName))
                        {
                            if (p.Id == curID || p.MainModule == null) continue;
                            
                            // При проверке пути пропускаем процесс с тем же путём к исполняемому файлу
                            if (checkPath && p.MainModule.FileName.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                                continue;

                            // Сначала попробуем сделать всё проще через дескриптор окна
                            // Если процесс ещё не запустился, дескриптор будет равен нулю
                            // В этом случае будем перебирать окна и определять принадлежность окна по ID процесса 
                            if (p.MainWindowHandle.ToInt32() != 0)
                            {
                                if (IsIconic(p.MainWindowHandle))
                                {
                                    ShowWindow(p.MainWindowHandle, SwRestore);
                                    break;
                                }
                                SetForegroundWindow(p.MainWindowHandle);
                                break;
                            }
                            else
                            {
                                EnumWindows(new EnumWindowProc(WindowEnumerated), p.Id);
                                break;
                            }
                        }
                    }
                    return true;
                }
                
            }
            Application.ApplicationExit += OnApplicationExit;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainExceptionHandler;
            return false;

        }

        /// <summary>
        /// Метод освобождает мьютекс, используемый для проверки единственного запущенного экземпляра.
        /// </summary>
        public static void Dispose()
        {
            try
            {
                if (_mutex != null)
                {
                    _mutex.Close();
                    _mutex = null;
                }
            }
            catch
            { }
        }

        private static bool WindowEnumerated(IntPtr hWnd, int processID)
        {
            int id;
            GetWindowThreadProcessId(hWnd, out id);
            if (id == processID)
            {
                SetForegroundWindow(hWnd);
                ShowWindow(hWnd, SwRestore);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Обработчик события выхода из приложения Application.ApplicationExit
        /// </summary>
        /// <param name="sender">Объект, сгенерировавший событие</param>
        /// <param name="e">Аргументы события</param>
        private static void OnApplicationExit(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Обработчик события, вызываемого при возникновении необработанного исключения в домене приложения
        /// </summary>
        /// <param name="sender">Объект, которыйц сгенерировал исключение</param>
        /// <param name="e">Аргументы события</param>
        private static void CurrentDomainExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            if(e.IsTerminating)
                OnApplicationExit(null, null);
        }
    }
}
