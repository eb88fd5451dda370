/*
 * Defines the constants of the PMX serial protocol and a base link class. The enums give frame
 * byte offsets, command codes, error and status bits, mode flags and RAM addresses, which the
 * group code writes into frames. PmxBase holds a CRC-16 routine that runs a 256-entry lookup table
 * over a byte list. It also has virtual exchange methods, which PmxSerialClass overrides to move
 * bytes over a serial port.
 */
namespace PMX
{
    using System;
    using System.Numerics;
    using System.Collections.Generic;

    /// <summary>
    /// Sets 8 bytes as the minimum frame size in each direction.
    /// </summary>
    public enum MinimumLength : int
    {
        Send = 8,
        Receive = 8
    }

    /// <summary>
    /// Byte offsets within a frame. The group frames follow them: start bytes at 0 and 1, ID at 2,
    /// length at 3, command at 4 and the RAM address from 5. Option and Status share offset 5, so
    /// either name indexes the same byte.
    /// </summary>
    public enum BuffPter : int
    {
        Header      = 0,
        Header1     = 1,
        ID          = 2,
        Length      = 3,
        CMD         = 4,
        Option      = 5,
        Status      = 5,
        Data        = 6,
    }

    /// <summary>
    /// Each failure code sits in the high byte with a zero low byte, so ANDing a result with
    /// ErrorMask (0xFF00) keeps the error part; OK is 0 and NG sets only the top bit.
    /// </summary>
    public enum ComError : int
    {
        OK = 0,
        TimeOut         = 0xFF00,
        CrcError        = 0xFE00,
        FormatError     = 0xFD00,
        SendError       = 0xFC00,
        ReceiveError    = 0xFB00,
        MotorREADConvertError = 0xFA00,
        NG = 0x8000,
        ErrorMask = 0xFF00,        
    }

    /// <summary>
    /// Bit flags: combined modes are ORs of the single ones, so PositionCurrentTime is 1 | 4 | 32 =
    /// 37. The largest value is 41, so every mode fits the single byte the group code writes to
    /// RamAddrList.ControlMode.
    /// </summary>
    public enum ControlMode : int
    {
        Position            = 1,
        Speed               = 2,
        PositionSpeed       = (Position | Speed),        
        Current             = 4,
        PositionCurrent     = (Position | Current),
        SpeedCurrent        = (Speed | Current),
        PositionSpeedCurrent = (Position | Speed | Current),
        Torque              = 8,
        PositionTorque      = (Position | Torque),
        SpeedTorque         = (Speed | Torque),
        PositionSpeedTorque = (Position | Speed | Torque),
        PWM                 = 16,
        Time                = 32,
        PositionTime        = (Position | Time),
        PositionCurrentTime = (Position | Current | Time),
        PositionTorqueTime  = (Position | Torque | Time),
    }
  
    /// <summary>
    /// One bit per error class, so the eight classes fill one byte and can be set together; 0x0A
    /// means MotorError and CommandError.
    /// </summary>
    public enum PmxStatusErrorList : int
    {
        SystemError         = 0x01,
        MotorError          = 0x02,
        CommunicationError  = 0x04,
        CommandError        = 0x08,
        RamAccessError      = 0x10,
        ModeError           = 0x20,
        DataError           = 0x40,
        RunError            = 0x80,
    }

    /// <summary>
    /// Mask is 0x01 | 0x02 | 0x04 | 0x08 = 0x0F. Control is 0 and sets no bit, and Error (0xFF)
    /// lies outside the mask. The group code writes these values as one byte to
    /// RamAddrList.TorqueSwitch.
    /// </summary>
    public enum TorqueSwitchType : int
    {
        Control = 0x00,
        TorqueOn = 0x01,
        Free = 0x02,
        Brake = 0x04,
        Hold = 0x08,
        Mask = (Brake | TorqueOn | Free | Hold),
        Error = 0xff
    }

    public enum TrajectoryType : int
    {
        Even = 1,
        FifthPoly = 5,
        Error = 0xff
    }

    public enum CloneReverseType : int
    {
        Clone = 1,
        Reverse = 2
    }

    /// <summary>
    /// Command codes placed at BuffPter.CMD; the group frames use MemWRITE (0xA1).
    /// </summary>
    public enum SendCmd : int
    {
        MemREAD = 0xA0,
        MemWRITE = 0xA1,
        LOAD = 0xA2,
        SAVE = 0xA3,
        MotorREAD = 0xA4,
        MotorWRITE = 0xA5,
        SystemREAD = 0xBB,
        SystemWRITE = 0xBC,
        ReBoot = 0xBD,
        FactoryReset = 0xBE,
    }

    /// <summary>
    /// Codes run from 0x00 to 0x07 in rising rate order; the leading underscore is needed because a
    /// C# identifier cannot start with a digit.
    /// </summary>
    public enum EditBaudrate : int
    {
         _57600 = 0x00, _115200 = 0x01, _625000 = 0x02, _1000000 = 0x03, _1250000 = 0x04, _1500000 = 0x05, _2000000 = 0x06,_3000000 = 0x07
    }

    public enum EditParity : int
    {
        ParityNone = 0x00,
        Odd = 0x01,
        Even = 0x02
    }

    /// <summary>
    /// The five low bits reuse the ControlMode single-mode flags, 0x20 to 0x80 add the upper three,
    /// and Full sets all eight; Position | Voltage is 0x81.
    /// </summary>
    public enum ReceiveDataOption : int
    {
        NoReturn = 0x00,
        Position = (Byte)ControlMode.Position,
        Speed = (Byte)ControlMode.Speed,
        Current = (Byte)ControlMode.Current,
        Torque = (Byte)ControlMode.Torque,
        Pwm = (Byte)ControlMode.PWM,
        MotorTemp = 0x20,
        CpuTemp = 0x40,
        Voltage = 0x80,
        Full = 0xFF,
    }

    /// <summary>
    /// RAM byte addresses. The gaps give each field's width: gain entries step by 4 bytes, limits
    /// and ranges by 2, preset entries by 1. The group code splits an address with % 256 and / 256,
    /// so 700 goes out as 0xBC, then 0x02.
    /// </summary>
    public enum RamAddrList : int
    {
        PositionKp = 0,
        PositionKi = 4,
        PositionKd = 8,
        PositionStrc = 12,
        SpeedKp = 16,
        SpeedKi = 20,
        SpeedKd = 24,
        CurrentKp = 32,
        CurrentKi = 36,
        CurrentKd = 40,
        TorqueKp = 48,
        TorqueKi = 52,
        TorqueKd = 56,
        PositionDeadBand = 64,
        SpeedDeadBand = 66,
        CurrentDeadBand = 68,
        TorqueDeadBand = 70,
        CenterOffset = 72,
        CloneReverse = 74,
        MinVoltageLimit = 76,
        MinVoltageLimitPower = 78,
        MaxVoltageLimit = 80,
        MaxVoltageLimitPower = 82,
        CurrentLimit = 84,
        CurrentLimitPower = 86,
        MotorTempLimit = 88,
        MotorTempLimitPower = 90,
        CpuTempLimit = 92,
        CpuTempLimitPower = 94,
        CwPositionLimit = 96,
        CwPositionLimitPower = 98,
        CcwPositionLimit = 100,
        CcwPositionLimitPower = 102,
        MaxGoalSpeed = 104,
        MaxGoalCurrent = 106,
        MaxGoalTorque = 108,
        TotalPowerRate = 110,
        LockDetectTime = 112,
        LockThresholdPower = 114,
        LockDetectOutputPower = 116,
        presetPosAddr = 118,
        presetSpdAddr = 119,
        presetCurAddr = 120,
        presetTrqAddr = 121,
        PositionKp2 = 124,
        PositionKi2 = 128,
        PositionKd2 = 132,
        PositionStrc2 = 136,
        SpeedKp2 = 140,
        SpeedKi2 = 144,
        SpeedKd2 = 148,
        CurrentKp2 = 156,
        CurrentKi2 = 160,
        CurrentKd2 = 164,
        TorqueKp2 = 172,
        TorqueKi2 = 176,
        TorqueKd2 = 180,
        PositionKp3 = 188,
        PositionKi3 = 192,
        PositionKd3 = 196,
        PositionStrc3 = 200,
        SpeedKp3 = 204,
        SpeedKi3 = 208,
        SpeedKd3 = 212,
        CurrentKp3 = 220,
        CurrentKi3 = 224,
        CurrentKd3 = 228,
        TorqueKp3 = 236,
        TorqueKi3 = 240,
        TorqueKd3 = 244,
        NowPosition = 300,
        NowSpeed = 302,
        NowCurrent = 304,
        NowTorque = 306,
        NowPwm = 308,
        MotorTemp = 310,
        CPUTemp = 312,
        InputVoltage = 314,
        TrajectoryTime = 316,
        EncoderValue = 318,
        ErrorStatus = 400,
        ErrorSystem = 401,
        ErrorMotor = 402,
        ErrorRamAccess = 404,
        TorqueSwitch = 500,
        ControlMode = 501,
        MotorReceiveData = 502,
        Trajectory = 503,
        ShortBrakeCurrent = 530,
        ShortBrakeTorque = 531,
        ShortBrakePWM = 532,
        LedMode = 533,
        CenterOffsetMinRange = 600,
        CenterOffsetMaxRange = 602,
        MinVoltageMinRange = 604,
        MinVoltageMaxRange = 606,
        MaxVoltageMinRange = 608,
        MaxVoltageMaxRange = 610,
        FailSafeVoltageMinRange = 612,
        FailSafeVoltageMaxRange = 614,
        CurrentMinRange = 616,
        CurrentMaxRange = 618,
        MotorTempMinRange = 620,
        MotorTempMaxRange = 622,
        CpuTempMinRange = 624,
        CpuTempMaxRange = 626,
        CwPositionMinRange = 628,
        CwPositionMaxRange = 630,
        CcwPositionMinRange = 632,
        CcwPositionMaxRange = 634,
        MaxGoalSpeedMinRange = 636,
        MaxGoalSpeedMaxRange = 638,
        MaxGoalCurrentMinRange = 640,
        MaxGoalCurrentMaxRange = 642,
        MaxGoalTorqueMinRange = 644,
        MaxGoalTorqueMaxRange = 646,
        /// <summary>
        /// The group frames start writing here, with one 2-byte value per motor in list order.
        /// </summary>
        GoalCommandValue1 = 700,
        GoalCommandValue2 = 702,
        GoalCommandValue3 = 704,
    }

    public partial class PmxBase
    {
        /// <summary>
        /// CRC 계산을 위한 테이블.
        /// </summary>
        private ushort[] crcTable = new ushort[256] {
            0x0000, 0xC0C1, 0xC181, 0x0140, 0xC301, 0x03C0, 0x0280, 0xC241, 0xC601, 0x06C0, 0x0780, 0xC741, 0x0500, 0xC5C1, 0xC481, 0x0440,
            0xCC01, 0x0CC0, 0x0D80, 0xCD41, 0x0F00, 0xCFC1, 0xCE81, 0x0E40, 0x0A00, 0xCAC1, 0xCB81, 0x0B40, 0xC901, 0x09C0, 0x0880, 0xC841,
            0xD801, 0x18C0, 0x1980, 0xD941, 0x1B00, 0xDBC1, 0xDA81, 0x1A40, 0x1E00, 0xDEC1, 0xDF81, 0x1F40, 0xDD01, 0x1DC0, 0x1C80, 0xDC41,
            0x1400, 0xD4C1, 0xD581, 0x1540, 0xD701, 0x17C0, 0x1680, 0xD641, 0xD201, 0x12C0, 0x1380, 0xD341, 0x1100, 0xD1C1, 0xD081, 0x1040,
            0xF001, 0x30C0, 0x3180, 0xF141, 0x3300, 0xF3C1, 0xF281, 0x3240, 0x3600, 0xF6C1, 0xF781, 0x3740, 0xF501, 0x35C0, 0x3480, 0xF441,
            0x3C00, 0xFCC1, 0xFD81, 0x3D40, 0xFF01, 0x3FC0, 0x3E80, 0xFE41, 0xFA01, 0x3AC0, 0x3B80, 0xFB41, 0x3900, 0xF9C1, 0xF881, 0x3840,
            0x2800, 0xE8C1, 0xE981, 0x2940, 0xEB01, 0x2BC0, 0x2A80, 0xEA41, 0xEE01, 0x2EC0, 0x2F80, 0xEF41, 0x2D00, 0xEDC1, 0xEC81, 0x2C40,
            0xE401, 0x24C0, 0x2580, 0xE541, 0x2700, 0xE7C1, 0xE681, 0x2640, 0x2200, 0xE2C1, 0xE381, 0x2340, 0xE101, 0x21C0, 0x2080, 0xE041,
            0xA001, 0x60C0, 0x6180, 0xA141, 0x6300, 0xA3C1, 0xA281, 0x6240, 0x6600, 0xA6C1, 0xA781, 0x6740, 0xA501, 0x65C0, 0x6480, 0xA441,
            0x6C00, 0xACC1, 0xAD81, 0x6D40, 0xAF01, 0x6FC0, 0x6E80, 0xAE41, 0xAA01, 0x6AC0, 0x6B80, 0xAB41, 0x6900, 0xA9C1, 0xA881, 0x6840,
            0x7800, 0xB8C1, 0xB981, 0x7940, 0xBB01, 0x7BC0, 0x7A80, 0xBA41, 0xBE01, 0x7EC0, 0x7F80, 0xBF41, 0x7D00, 0xBDC1, 0xBC81, 0x7C40,
            0xB401, 0x74C0, 0x7580, 0xB541, 0x7700, 0xB7C1, 0xB681, 0x7640, 0x7200, 0xB2C1, 0xB381, 0x7340, 0xB101, 0x71C0, 0x7080, 0xB041,
            0x5000, 0x90C1, 0x9181, 0x5140, 0x9301, 0x53C0, 0x5280, 0x9241, 0x9601, 0x56C0, 0x5780, 0x9741, 0x5500, 0x95C1, 0x9481, 0x5440,
            0x9C01, 0x5CC0, 0x5D80, 0x9D41, 0x5F00, 0x9FC1, 0x9E81, 0x5E40, 0x5A00, 0x9AC1, 0x9B81, 0x5B40, 0x9901, 0x59C0, 0x5880, 0x9841,
            0x8801, 0x48C0, 0x4980, 0x8941, 0x4B00, 0x8BC1, 0x8A81, 0x4A40, 0x4E00, 0x8EC1, 0x8F81, 0x4F40, 0x8D01, 0x4DC0, 0x4C80, 0x8C41,
            0x4400, 0x84C1, 0x8581, 0x4540, 0x8701, 0x47C0, 0x4680, 0x8641, 0x8201, 0x42C0, 0x4380, 0x8341, 0x4100, 0x81C1, 0x8081, 0x4040,
        };

        /// <summary>
        /// Tx data buffer
        /// </summary>
        private List<Byte> pmx_tx_buff = new List<Byte>();

        /// <summary>
        /// Rx data buffer
        /// </summary>
        private List<Byte> pmx_rx_buff = new List<Byte>();

        /// <summary>
        /// CRC 계산.
        /// </summary>
        /// <param name="nData">크기</param>
        /// <param name="Array">계산 데이터</param>
        /// <returns></returns>
        public UInt16 crc16Update(int nData, List<Byte> Array)
        {
            // Starts from 0 and folds in every byte of Array in turn; an empty list returns 0.
            UInt16 crc = 0;

            foreach (Byte it in Array)
            {
                UInt16 tmp;

                // The table index is the low byte of the running value XOR the next input byte, so
                // it is always 0 to 255.
                tmp = (UInt16)((crc ^ it) & 0xff);
                // Shifts the running value right by 8 and XORs in the table entry, the
                // right-shifting table form of CRC-16, one byte per step.
                crc = (UInt16)((crc >> 8) ^ crcTable[tmp]);
            }

            return crc;
        }

        /// <summary>
        /// Serial 통신 클래스
        /// 다른 인터페이스 데이터 처리 시 이곳에 해당 인터페이스 개체를 할당한 동기/비동기 함수를 작성
        /// </summary>
        public virtual bool synchronize(List<byte> txBuf, out List<byte> rxBuf, int rxLen) { rxBuf = new List<byte>(); return true; }

        /// <summary>
        /// Callback type that receives whether a connection is open.
        /// </summary>
        public delegate void ConnectionIsOpen( bool isOpen );
        /// <summary>
        /// The base version returns true and leaves rxBuf untouched. PmxSerialClass overrides it to
        /// send txBuf, then read a reply whose length comes from that reply's byte 3.
        /// </summary>
        public virtual bool synchronizeVariableRead(List<byte> txBuf, ref List<byte> rxBuf) { return true; }
    }
}
