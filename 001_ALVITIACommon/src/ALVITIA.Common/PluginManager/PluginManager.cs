using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace ALVITIA.Common.PluginManager
{
    /// <summary>
    /// Аргументы события создания объекта нового плагина
    /// </summary>
    /// <typeparam name="T">Тип плагина</typeparam>
    public class PluginEventArgs<T>: EventArgs
    {
        #region Поля и свойства

        T _plugin;

        /// <summary>
        /// Созданный менеджером плагин
        /// </summary>
        public T Plugin { get { return _plugin; } set { _plugin = value; } }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Создаёт объект аргументов
        /// </summary>
        public PluginEventArgs()
        {
        }
        /// <summary>
        /// Создаёт объект аргументов случая с созданием нового плагина
        /// </summary>
        /// <param name="Plugin">Созданный плагин</param>
        public PluginEventArgs(T Plugin)
        {
            _plugin = Plugin;
        }

        #endregion
    }

    /// <summary>
    /// Менеджер плагинов пытается найти все доступные сборки после конструирования. Для мониторинга наличия новых доступных сборок следует трбуется
    /// установить свойство Listening. Найденные плагины хранятся в коллекции Plugins. При обработке сборок происходит поиск классов по реализации интерфейса. Найденные
    /// классы конструируются и сохраняются в коллекции менеджера и генерируется событие PluginAdded. При этом следует учесть, что этот метод запускается
    /// не в главном потоке, а в потоке, загружающем сборки. В реальном приложении нужно учесть как события вызовут главный поток, так и обязательность интерфейса, реализуемого
    /// плагинами.
    /// </summary>
    /// <typeparam name="T">Интерфейс плагина</typeparam>
    public class PluginManager<T> where T : class
    {
        public static readonly string LogFileName = "log.log";
        static readonly Type InterfaceType = typeof(T);

        #region Поля и события

        private DirLog _trace;

        List<T> _plugins = new List<T>(); 

        
        /// <summary>
        /// Событие возникает при попытке создать экземпляр нового
        /// плагина. Здесь можно указать свою функцию для создания объекта.
        /// Если внешияя функция вернёт null, то будет создаваться объект с помощью стандартного конструктора без параметров
        /// </summary>
        public event InitTypeInstanceDel<T> RequestCreateInstance;

        /// <summary>
        /// Событие возникает когда в менеджер добавляется новый плагин. Событие возникает автоматически при нахождении сборки с
        /// реализацией плагина
        /// </summary>
        public event EventHandler<PluginEventArgs<T>> PluginAdded;

        AssemblyLoader _asLoader;
        readonly string _pluginDir;

        #endregion
        #region Конструкторы

        /// <summary>
        /// Конструктор менеджера плагинов. 
        /// </summary>
        /// <param name="PluginDirectory">Директория, в которой находятся плагины и ведётся журнал.
        /// В конструкторе не включается мониторинг для добавления новых файлов</param>
        /// <param name="ReadExistAssemlies">Загружать ли уже имеющиеся сборки</param>
        public PluginManager(string PluginDirectory, bool ReadExistAssemlies)
        {
            _pluginDir = PluginDirectory;
            _trace = DirLog.GetInstance4Dir(Path.Combine(_pluginDir, LogFileName), true);
            _trace.TimeStamp = true;
            _trace.WriteLine();
             _trace.WriteLine();
            _trace.WriteLine("---***Начало работы менеджера плагинов***---");
            _trace.WriteLine("Создание загрузчика сборок.");
            _asLoader = new AssemblyLoader(_pluginDir, false);
            _asLoader.AssemblyLoaded += new EventHandler<AssemblyEventArgs>(_asLoader_AssemblyLoaded);
            if (ReadExistAssemlies)
                _asLoader.ReadExistAssemlies();
        }

        #endregion

        #region Методы
        
        /// <summary>
        /// Поиск имеющихся сборок с плагинами
        /// </summary>
        public void ReadExistAssemlies()
        {
            _asLoader.ReadExistAssemlies();
        }

        /// <summary>
        /// Свойство для доступа к внутреннему механизму загрузки сборок
        /// </summary>
        public bool Listening
        {
            get
            {
                return _asLoader.Listening;
            }
            set
            {
                _asLoader.Listening = value;
            }
        }

        /// <summary>
        /// Список найденных плагинов
        /// </summary>
        public List<T> Plugins
        {
            get
            {
                return _plugins;
            }
            set
            {
                _plugins = value;
            }
        }

        void _asLoader_AssemblyLoaded(object sender, AssemblyEventArgs e)
        {
            readPluginAssembly(e.Assembly);
        }

        int readPluginAssembly(Assembly assembly)
        {
            lock (_plugins)
            {
                int initPluginCount = _plugins.Count;
                try
                {
                    var allTypes = assembly.GetExportedTypes();
                    foreach (var curType in allTypes)
                    {
                        if (InterfaceType.IsAssignableFrom(curType) && !curType.IsAbstract)
                        {
                            Predicate<T> isSameTypePlugin = plug => plug.GetType().FullName == curType.FullName;
                            if (!_plugins.Exists(isSameTypePlugin))
                            {
                                Type[] consTypes = new Type[] { };
                                ConstructorInfo defCons = curType.GetConstructor(consTypes);
                                if (null == defCons)
                                    continue;
                                T newInstance = null;
                                if (null != RequestCreateInstance)
                                {
                                    foreach (var ev in RequestCreateInstance.GetInvocationList())
                                    {
                                        var curSubs = ev as InitTypeInstanceDel<T>;
                                        if (null != curSubs)
                                        {
                                            try
                                            {
                                                newInstance = curSubs(defCons);
                                            }
                                            catch (OperationCanceledException)
                                            {
                                                break;
                                            }
                                            if (null != newInstance)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (null == newInstance)
                                    newInstance = (T)defCons.Invoke(consTypes);
                                _plugins.Add(newInstance);
                                if (null != PluginAdded)
                                    PluginAdded(this, new PluginEventArgs<T>(newInstance));
                                _trace.WriteLine("Плагин добавлен. Имя {0} из {1}", curType.FullName, curType.Namespace);
                            }
                            else
                            {
                                _trace.WriteLine("Плагин НЕ добавлен, так как другой плагин с таким же полным именем типа уже загружен. Имя {0} из {1}", curType.FullName, curType.Assembly.FullName);
                            }
                        }
                    }
                    if (_plugins.Count == initPluginCount)
                        _trace.WriteLine("Среди {0} типов сборки {1} не найдено правильных плагинов ", allTypes.Length, assembly.FullName);
                }
                catch (TypeLoadException typeLoadException)
                {
                    _trace.WriteLine("Типы из сборки {0} не могут быть загружены по причине {1}", assembly.FullName,
                                     typeLoadException.Message);
                }
                return _plugins.Count - initPluginCount;
            }
        }

        /// <summary>
        /// Путь к директории плагинов
        /// </summary>
        public string PluginSubdirPath
        {
            get { return _pluginDir; }
        }

        /// <summary>
        /// Позволяет загрузить любую сборку с помощью имени файла. 
        /// </summary>
        /// <param name="Filename">Имя файла сборки</param>
        public void BeginLoadAssembly(string Filename)
        {
            _asLoader.BeginLoadAssembly(Filename);
        }

        /// <summary>
        /// Позволяет поискать типы, реализующие заданные интерфейсы среди уже загруженной сборки
        /// </summary>
        /// <param name="Assembly">Сборка, для которой будет проведён поиск</param>
        /// <returns>Количество добавленных плагинов</returns>
        public int ParseLoadedAssembly(Assembly Assembly)
        {
            return readPluginAssembly(Assembly);
        }
        #endregion
    }
}
