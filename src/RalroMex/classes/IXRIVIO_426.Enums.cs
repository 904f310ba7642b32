/*
 * Declares the enums shared by the partial class: access levels, device states, sensor types,
 * measurement units and sensor numbers.
 */
namespace RalroMex
{
    public partial class IXRIVIO_426
    {
        //Уровни доступа
        public enum AccessLevels {  _User = 0, _Admin = 1, _Service = 2, _Factory = 3};

        //Состояния устройства
        private enum STATE { STATE_NORMAL = 0, STATE_SERVICE, STATE_ALARM, STATE_ALARM_PUMP, STATE_FAIL, STATE_WARNING, STATE_WARMING};

        //Тип сенсора
        public enum SensorType {  NS = 0, EC, TC, PID, O2, MIPEX, CUBIC, DYNAMENT  };

        //Единицы измерения для сенсоров
        public enum SensorUnits {  NONE = 0, VOL, PPM, PPB, MGM, LEL};

        /// <summary>
        /// Names _1 to _6 carry values 0 to 5, a zero-based index.
        /// </summary>
        public enum SensorNumber { _1 = 0, _2, _3, _4, _5, _6}; 
    }
}
