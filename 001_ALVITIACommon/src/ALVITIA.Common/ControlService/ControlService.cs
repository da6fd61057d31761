using ALVITIA.Common.Caption;

namespace ALVITIA.Common.ControlService
{
    /// <summary>
    /// Делегат для метода запуска обработки входящих команд на сервисе обработки команд
    /// </summary>
    public delegate CSResult CSCommandProcessDelegate(ControlServiceCommand inCommand);



    /// <summary>
    /// прототип для нескольких методов: OnClientConnected, OnClientDisconnected
    /// </summary>
    /// <param name="inClient">соединение с клиентом</param>
    public delegate void ClientDelegate(IClient inClient);

    /// <summary>
    /// Тип состояния
    /// </summary>
    public enum ControlStatus
    {
        [Caption("Норм")]
        Normal,
        [Caption("Отл")]
        Valid,
        [Caption("Уд")]
        Risk,
        [Caption("Неуд")]
        Attention
    }

    /// <summary>
    /// Виды команд от клиента
    /// </summary>
    public enum CSCommandType
    {
        Status,

        Program,      
        FullCards,    
        ChangeCards,  
        Regimes,
        Time,         
        Cancel,
        StopRead,     
        StartRead,

        Custom
    }

   
}
