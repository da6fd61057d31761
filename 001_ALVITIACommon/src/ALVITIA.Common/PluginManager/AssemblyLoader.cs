using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;

namespace ALVITIA.Common.PluginManager
{
    /// <summary>
    /// Аргументы события AssemblyLoaded
    /// </summary>
    class AssemblyEventArgs : EventArgs
    {
        /// <summary>
        /// Инициализация экземпляра AssemblyEventArgs с параметрами по умолчанию
        /// </summary>
        public AssemblyEventArgs()
        {
        }

        /// <summary>
        /// Инициализация экземпляра AssemblyEventArgs
        /// </summary>
        /// <param name="assembly">Информация о сборке</param>
        public AssemblyEventArgs(Assembly assembly)
        {
            Assembly = assembly;
        }

        #region properties

        /// <summary>
        /// Получает или устанавливает Информацию о сборке
        /// </summary>
        public Assembly Assembly
        {
            get;
            set;
        }

        #endregion
    }

    /// <summary>
    /// Загрузчик сборок плагинов.
    /// Следит за каталгом с плагинами и загружает обнаруженные там сборки (если они есть).
    /// </summary>
    /// <remarks>Интервал повтоных попыток обработки файлов равен 1 секунде</remarks>
    class AssemblyLoader
    {
        #region Fields

        /// <summary>
        /// Интервал перепроверки файлов.
        /// Файлы должны проверзяться на доступность для записи, так как первый вызов события может прийти, когда файл ещё не закончен записью.
        /// </summary>
        private static int RetryTime = 1000;
        
        /// <summary>
        /// Расширение загружаемых файлов сборок
        /// </summary>
        private const string AssemblyExt = ".dll";

        /// <summary>
        /// Таймер -- ожидание перед повторной попыткой загрузки файлов
        /// </summary>
        private readonly Timer _LoadTimer;

        /// <summary>
        /// Наблюдатель за файловой системой каталога плагинов
        /// </summary>
        private readonly FileSystemWatcher _fsWatcher;

        /// <summary>
        /// Список загружаемых на данный момент сборок
        /// </summary>
        private readonly LinkedList<string> _Assemblies2Load = new LinkedList<string>();

        /// <summary>
        /// Экземпляр DirLog.
        /// Используется для журналирования событий мониторинга папки с плагинами.
        /// </summary>
        private readonly DirLog _trace;

        /// <summary>
        /// Путь к папке с плагинами
        /// </summary>
        private readonly string _monitoringDirPath;
        #endregion

        /// <summary>
        /// Инициализация экземпляра AssemblyLoader
        /// </summary>
        /// <param name="Directory4Monitoring">Путь к папке для мониторинга</param>
        /// <param name="Listen">Слежение за папкой для мониторинга</param>
        public AssemblyLoader(string Directory4Monitoring, bool Listen)
        {
            DeleteWrongFiles = true;
            _trace = DirLog.GetInstance4Dir(Path.Combine(Directory4Monitoring, PluginManager<object>.LogFileName), true);
                
            _monitoringDirPath = Directory4Monitoring;
            if (!Directory.Exists(_monitoringDirPath))
            {
                Directory.CreateDirectory(_monitoringDirPath);
            }
            _LoadTimer = new Timer(TimerCB, null, Timeout.Infinite, Timeout.Infinite);
            
            _fsWatcher = new FileSystemWatcher(_monitoringDirPath);
            _fsWatcher.Created += _fsWatcher_Created;
            
            Listening = Listen;
        }
        #region properties

        /// <summary>
        /// Получает или устанавливает признак включения/отключения мониторинга файловой системы папки с плагинами
        /// </summary>
        public bool Listening
        {
            get { return _fsWatcher.EnableRaisingEvents; }
            set
            {
                if (value)
                {
                    _trace.WriteLine("Ожидание добавления файлов...");
                }
                else
                {
                    _trace.WriteLine("Отмена ожидания добавления файлов...");
                }
                _fsWatcher.EnableRaisingEvents = value;
            }
        }

        /// <summary>
        /// Получает или устанавливает признак удаления файлов, не являющихся сборками.
        /// Эти файлы обычно вызывают генерирование исключения System.BadImageFormatException при попытке загрузить сборку.
        /// </summary>
        public bool DeleteWrongFiles
        {
            get;
            set;
        }
        #endregion

        #region events
        
        /// <summary>
        /// В случае добавления сборки в каталог с плагинами. Событие генерируется после загрузки сборки.
        /// </summary>
        public event EventHandler<AssemblyEventArgs> AssemblyLoaded;

        #endregion

        #region methods
        /// <summary>
        /// Обработчик события добавления нового файла в каталог папки плагинов 
        /// </summary>
        /// <param name="sender">Объект, сгенерировавший событие</param>
        /// <param name="e">Аргументы события</param>
        private void _fsWatcher_Created(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Created && string.Equals(Path.GetExtension(e.Name), AssemblyExt, StringComparison.OrdinalIgnoreCase))
            {
                _trace.WriteLine("Обнаружено дабовление файла {0}", e.Name);
                BeginLoadAssembly(e.FullPath);
            }
        }

        /// <summary>
        /// Запускает процесс загрузки сборки из файла по пути Filename
        /// </summary>
        /// <param name="Filename">Путь к файлу, содержащему сборку</param>
        /// <remarks>Файл перед попыткой загрузки проверяется на доступность для записи. Если загружаемый файл ещё находится в процессе записи, то он просто будет загружен позже</remarks>
        public void BeginLoadAssembly(string Filename)
        {
            _trace.WriteLine("Постановка сборки {0} в очередь загрузки", Filename);
            lock (_Assemblies2Load)
            {
                if (!_Assemblies2Load.Contains(Filename))
                {
                    _Assemblies2Load.AddLast(Filename);
                    BeginLoad();
                }
            }
        }

        /// <summary>
        /// Начинает загрузку сборок в очереди на загрузку, если очередь не пуста.
        /// </summary>
        private void BeginLoad()
        {
            if (_Assemblies2Load.Count != 0)
            {
                _trace.WriteLine("Запуск таймера загрузки");
                _LoadTimer.Change(0, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Обработчик срабатывания таймера _LoadTimer.
        /// Осуществляет попытку загрузить сборки из очереди.
        /// </summary>
        /// <param name="State">Состояние, передаваемое таймером</param>
        private void TimerCB(Object State)
        {
            _trace.WriteLine("Срабатывание таймера загрузки");

            // Необходима защита для доступа, так как коллекция добавляет элементы (бывает что сразу не хватает места для добавления элемента, а потом коллекция их переставляет в массиве)
            Monitor.Enter(_Assemblies2Load);

            List<string> processed = new List<string>();
            // Пробегаемся по коллекции
            foreach (string Filename in _Assemblies2Load)
            {
                processed.AddRange(LoadAssembly(Filename));
            }
            // Удаляем обработанные файлы из коллекции
            foreach (string s in processed)
            {
                _Assemblies2Load.Remove(s);
            }

            // Если остались нерешённые проблемы -- плоду таймер на повторную загрузку
            if (_Assemblies2Load.Count > 0)
            {
                _trace.WriteLine("Не все сборки получилось загрузить (осталось {0}). Повторная попытка через {1} секунд",
                    _Assemblies2Load.Count, RetryTime / 1000f);
                _LoadTimer.Change(RetryTime, Timeout.Infinite);
            }
            else
            {
                _trace.WriteLine("Все сборки из очереди загружены. Очередь пуста. Ожидание...");
                _trace.WriteLine();
            }
            // Отпускаем, чё
            Monitor.Exit(_Assemblies2Load);
        }

        /// <summary>
        /// Загружает сборку в память.
        /// </summary>
        /// <param name="Filename">Имя файла сборки</param>
        /// <returns>Список обработанных файлов</returns>
        private List<string> LoadAssembly(string Filename)
        {
            List<string> RetList = new List<string>();
            try
            {
                _trace.WriteLine("Загрузка сборки из файла {0}", Filename);
                FileStream stream = File.OpenWrite(Filename);
                stream.Close(); stream.Dispose();

                Assembly plugin = Assembly.LoadFrom(Filename);
                _trace.WriteLine("Сборка {0} опознана.", plugin.FullName);

                if (AssemblyLoaded != null)
                    AssemblyLoaded(this, new AssemblyEventArgs(plugin));

                RetList.Add(Filename);
            }
            catch (BadImageFormatException ex)
            {
                _trace.WriteLine("Ошибка загрузки сборки {0} по причине {1}. Сборку нельзя загрузить.", Path.GetFileName(Filename), ex.Message);
                RetList.Add(Filename);
                if (DeleteWrongFiles)
                {
                    _trace.WriteLine("Попытка удаления сбойного файла.");
                    try
                    {
                        File.Delete(Filename);
                    }
                    catch (Exception ex1)
                    {
                        _trace.WriteLine("Попытка удаления провалилась по причине {0}.", ex1.Message);
                    }
                }

            }
            catch (FileLoadException ex)
            {
                _trace.WriteLine("Ошибка загрузки файла {0} по причине {1}:{2}. Загрузка отложена.", Path.GetFileName(Filename), ex.GetType().FullName, ex.Message);
            }
            catch (IOException ex)
            {
                _trace.WriteLine("Ошибка загрузки файла {0} по причине {1}:{2}. Загрузка отложена.", Path.GetFileName(Filename), ex.GetType().FullName, ex.Message);
            }
            catch (Exception ex)
            {
                _trace.WriteLine("Ошибка загрузки сборки {0} по причине {1}:{2}. Сборку нельзя загрузить.", Path.GetFileName(Filename), ex.GetType().FullName, ex.Message);
                RetList.Add(Filename);
            }
            return RetList;
        }

        /// <summary>
        /// Ставит в очередь на загрузку все сборки, лежащие в папке мониторинга плагинов.
        /// Используется при инициализации менеджера плагинов.
        /// </summary>
        public void ReadExistAssemlies()
        {
            _trace.WriteLine("Постановка в очередь загрузки всех сборок, уже лежащих в директории плагинов");
            foreach (FileInfo file in new DirectoryInfo(_monitoringDirPath).GetFiles("*.dll"))
            {
                Monitor.Enter(_Assemblies2Load);
                if (!_Assemblies2Load.Contains(file.FullName))
                    _Assemblies2Load.AddLast(file.FullName);
                Monitor.Exit(_Assemblies2Load);
            }
            if (_Assemblies2Load.Count == 0)
            {
                _trace.WriteLine("Сборок для загрузки не найдено");
            }
            BeginLoad();
        }

        #endregion
    }
}
