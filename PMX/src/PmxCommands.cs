namespace PMX
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Command layer. Every command builds one frame (start bytes, ID, Length, command, option,
    /// data, CRC low byte first), exchanges it through synchronize / synchronizeVariableRead and
    /// returns the ComError kind in the high byte plus the unit's status byte in the low byte.
    /// </summary>
    public partial class PmxBase
    {
        /// <summary>
        /// Start bytes of every frame, sent and received.
        /// </summary>
        public byte txStartByte1 { get; } = 0xFF;
        public byte txStartByte2 { get; } = 0xFF;

        /// <summary>
        /// Every unit obeys a frame sent to this ID, and none answers it.
        /// </summary>
        private const byte BroadcastId = 0xFE;

        /// <summary>
        /// SystemREAD data: serial number (4), model (2), series (2), firmware version (4),
        /// response time, ID, baud rate code, parity.
        /// </summary>
        private const int SystemReadLength = 16;

        /// <summary>
        /// Sends one frame and checks the reply. rxDataLen is the length of the reply's data, or -1
        /// when it depends on the unit's receive mode and is read from the reply's Length byte.
        /// </summary>
        private ushort exchange(byte id, SendCmd cmd, byte option, byte[] data, int rxDataLen, out List<byte> rxData)
        {
            rxData = new List<byte>();
            var txBuf = new List<byte> { txStartByte1, txStartByte2, id, (byte)((int)MinimumLength.Send + data.Length), (byte)cmd, option };
            txBuf.AddRange(data);
            ushort crc = crc16Update(txBuf.Count, txBuf);
            txBuf.Add((byte)(crc % 256));
            txBuf.Add((byte)(crc / 256));

            List<byte> rxBuf = new List<byte>();
            bool ok;
            if (id == BroadcastId)
                return synchronize(txBuf, out rxBuf, 0) ? (ushort)ComError.OK : (ushort)ComError.SendError;
            else if (rxDataLen < 0)
                ok = synchronizeVariableRead(txBuf, ref rxBuf);
            else
                ok = synchronize(txBuf, out rxBuf, (int)MinimumLength.Receive + rxDataLen);

            int n = rxBuf.Count;
            if (!ok || n < (int)MinimumLength.Receive)
                return (ushort)ComError.TimeOut;
            if (crc16Update(n - 2, rxBuf.GetRange(0, n - 2)) != rxBuf[n - 2] + rxBuf[n - 1] * 256)
                return (ushort)ComError.CrcError;

            ushort status = rxBuf[(int)BuffPter.Status];
            if (rxBuf[(int)BuffPter.Header] != txStartByte1 || rxBuf[(int)BuffPter.Header1] != txStartByte2
                || rxBuf[(int)BuffPter.ID] != id || rxBuf[(int)BuffPter.Length] != n || rxBuf[(int)BuffPter.CMD] != (byte)cmd)
                return (ushort)((ushort)ComError.FormatError | status);

            rxData = rxBuf.GetRange((int)BuffPter.Data, n - (int)MinimumLength.Receive);
            return status;
        }

        /// <summary>
        /// How many of the low `bits` bits of value are set.
        /// </summary>
        private static int bitCount(int value, int bits)
        {
            int count = 0;
            for (int i = 0; i < bits; i++)
            {
                if ((value & (1 << i)) != 0) count++;
            }
            return count;
        }

        private static byte[] toBytes(int value)
        {
            return new byte[] { (byte)(value & 0xff), (byte)((value >> 8) & 0xff) };
        }

        /// <summary>
        /// A position is signed while the control mode holds Position, like the goal it follows
        /// (-32000 is -320.00°); in the other modes the motor turns freely and its position is read
        /// unsigned, which only the int form of getPosition can hold.
        /// </summary>
        private static int toValue(List<byte> data, int index, bool isPosition, int controlMode)
        {
            int value = data[index] + data[index + 1] * 256;
            bool unsigned = isPosition && (controlMode & (int)ControlMode.Position) == 0;
            return unsigned ? value : (short)value;
        }

        private ushort memWrite(byte id, int addr, byte writeOpt, params byte[] values)
        {
            var data = new List<byte>(toBytes(addr));
            data.AddRange(values);
            return exchange(id, SendCmd.MemWRITE, writeOpt, data.ToArray(), 0, out _);
        }

        private ushort memReadInt16(byte id, RamAddrList addr, out int value, int controlMode)
        {
            var tx = new List<byte>(toBytes((int)addr)) { 2 };
            ushort flag = exchange(id, SendCmd.MemREAD, 0, tx.ToArray(), 2, out var rx);
            value = rx.Count == 2 ? toValue(rx, 0, addr == RamAddrList.NowPosition, controlMode) : 0;
            return flag;
        }

        /// <summary>
        /// Decodes the items the receive mode asks for, two bytes each in ReceiveDataOption bit order,
        /// into [位置, 速度, 電流, 推定トルク, PWM出力, モータ温度, CPU温度, 入力電圧]; items not asked for stay 0.
        /// </summary>
        private static ushort decodeMotorData(List<byte> data, byte receiveMode, byte controlMode, out int[] receiveData)
        {
            receiveData = new int[8];
            if (data.Count != 2 * bitCount(receiveMode, 8))
                return (ushort)ComError.MotorREADConvertError;

            int p = 0;
            for (int i = 0; i < 8; i++)
            {
                if ((receiveMode & (1 << i)) == 0) continue;
                receiveData[i] = toValue(data, p, i == 0, controlMode);
                p += 2;
            }
            return 0;
        }

        /// <summary>
        /// MotorWRITE: the option byte is the torque switch (Control leaves it as it is) and the data
        /// are the goals of the control mode, in ControlMode bit order.
        /// </summary>
        private ushort motorWrite(byte id, TorqueSwitchType torque, int[] goals, byte receiveMode, out int[] receiveData, byte controlMode)
        {
            receiveData = new int[8];
            var data = new List<byte>();
            foreach (var goal in goals)
            {
                data.AddRange(toBytes(goal));
            }
            ushort flag = exchange(id, SendCmd.MotorWRITE, (byte)torque, data.ToArray(), -1, out var rx);
            if ((flag & (ushort)ComError.ErrorMask) != 0 || id == BroadcastId)
                return flag;
            return (ushort)(flag | decodeMotorData(rx, receiveMode, controlMode, out receiveData));
        }

        public ushort setControlMode(byte drvID, byte control, byte writeOpt)
        {
            return memWrite(drvID, (int)RamAddrList.ControlMode, writeOpt, control);
        }

        public ushort setMotorReceive(byte id, byte receiveMode, byte writeOpt)
        {
            return memWrite(id, (int)RamAddrList.MotorReceiveData, writeOpt, receiveMode);
        }

        public ushort setTorqueSwitch(byte id, byte value, byte writeOpt)
        {
            return memWrite(id, (int)RamAddrList.TorqueSwitch, writeOpt, value);
        }

        public ushort setTrajectory(byte id, byte value, byte writeOpt)
        {
            return memWrite(id, (int)RamAddrList.Trajectory, writeOpt, value);
        }

        public ushort MemWRITEToInt16(byte id, int addr, short value, byte writeOpt)
        {
            return memWrite(id, addr, writeOpt, toBytes(value));
        }

        public ushort getPosition(byte id, out int position, byte controlMode)
        {
            return memReadInt16(id, RamAddrList.NowPosition, out position, controlMode);
        }

        public ushort getPosition(byte id, out short position)
        {
            ushort flag = memReadInt16(id, RamAddrList.NowPosition, out var value, (int)ControlMode.Position);
            position = (short)value;
            return flag;
        }

        public ushort getSpeed(byte id, out short speed)
        {
            ushort flag = memReadInt16(id, RamAddrList.NowSpeed, out var value, 0);
            speed = (short)value;
            return flag;
        }

        public ushort getCurrent(byte id, out short current)
        {
            ushort flag = memReadInt16(id, RamAddrList.NowCurrent, out var value, 0);
            current = (short)value;
            return flag;
        }

        public ushort setMotorTorqueOn(byte id, byte receiveMode, out int[] receiveData, byte controlMode)
        {
            return motorWrite(id, TorqueSwitchType.TorqueOn, new int[0], receiveMode, out receiveData, controlMode);
        }

        public ushort setMotorTorqueOn(byte id)
        {
            return exchange(id, SendCmd.MotorWRITE, (byte)TorqueSwitchType.TorqueOn, new byte[0], -1, out _);
        }

        public ushort setMotorFree(byte id)
        {
            return exchange(id, SendCmd.MotorWRITE, (byte)TorqueSwitchType.Free, new byte[0], -1, out _);
        }

        /// <summary>
        /// Writes the goals of the control mode, one per ControlMode bit it holds.
        /// </summary>
        public ushort MotorWRITE(byte id, int[] writeData, byte receiveMode, out int[] receiveData, byte controlMode)
        {
            // Position, Speed, Current, Torque, PWM and Time each take a goal.
            if (writeData == null || writeData.Length != bitCount(controlMode, 6))
            {
                receiveData = new int[8];
                return (ushort)ComError.FormatError;
            }
            return motorWrite(id, TorqueSwitchType.Control, writeData, receiveMode, out receiveData, controlMode);
        }

        public ushort MotorWRITEDouble(byte id, int targetVal1, int targetVal2, byte receiveMode, out int[] receiveData, byte controlMode)
        {
            return MotorWRITE(id, new int[] { targetVal1, targetVal2 }, receiveMode, out receiveData, controlMode);
        }

        public ushort MotorWRITESingle(byte id, int targetVal, byte receiveMode, out int[] receiveData, byte controlMode)
        {
            return MotorWRITE(id, new int[] { targetVal }, receiveMode, out receiveData, controlMode);
        }

        /// <summary>
        /// The reply's data are the torque switch, then the items of the receive mode.
        /// </summary>
        public ushort MotorREAD(byte id, byte receiveMode, out byte torqueSw, out int[] receiveData, byte controlMode)
        {
            receiveData = new int[8];
            torqueSw = 0;
            ushort flag = exchange(id, SendCmd.MotorREAD, 0, new byte[0], -1, out var rx);
            if ((flag & (ushort)ComError.ErrorMask) != 0 || id == BroadcastId)
                return flag;
            if (rx.Count == 0)
                return (ushort)(flag | (ushort)ComError.MotorREADConvertError);
            torqueSw = rx[0];
            return (ushort)(flag | decodeMotorData(rx.GetRange(1, rx.Count - 1), receiveMode, controlMode, out receiveData));
        }

        /// <summary>
        /// Goal position (GoalCommandValue1) through MotorWRITE.
        /// </summary>
        public ushort setPosition(byte id, short position)
        {
            return exchange(id, SendCmd.MotorWRITE, (byte)TorqueSwitchType.Control, toBytes(position), -1, out _);
        }

        /// <summary>
        /// As setPosition, and fills receiveData with the reply's items.
        /// </summary>
        public ushort setPosition(byte id, short position, byte receiveMode, int[] receiveData)
        {
            ushort flag = motorWrite(id, TorqueSwitchType.Control, new int[] { position }, receiveMode, out var data, (byte)ControlMode.Position);
            Array.Copy(data, receiveData, Math.Min(data.Length, receiveData.Length));
            return flag;
        }

        /// <summary>
        /// ROM settings into RAM.
        /// </summary>
        public ushort LOAD(byte id)
        {
            return exchange(id, SendCmd.LOAD, 0, new byte[0], 0, out _);
        }

        public ushort ReBoot(byte id, int resetTime)
        {
            return exchange(id, SendCmd.ReBoot, 0, toBytes(resetTime), 0, out _);
        }

        /// <summary>
        /// The unit takes it only with its own serial number.
        /// </summary>
        public ushort FactoryReset(byte id, byte[] serialNumber)
        {
            if (serialNumber == null || serialNumber.Length != 4)
                return (ushort)ComError.FormatError;
            return exchange(id, SendCmd.FactoryReset, 0, serialNumber, 0, out _);
        }

        public ushort SystemREAD(byte id, out byte[] systemData)
        {
            ushort flag = exchange(id, SendCmd.SystemREAD, 0, new byte[0], SystemReadLength, out var rx);
            systemData = rx.Count == SystemReadLength ? rx.ToArray() : new byte[SystemReadLength];
            return flag;
        }

        public ushort getSerialNumber(byte id, out byte[] serialNumber)
        {
            ushort flag = SystemREAD(id, out var systemData);
            serialNumber = new byte[4];
            Array.Copy(systemData, serialNumber, 4);
            return flag;
        }

        /// <summary>
        /// Option bits select the fields the unit takes: 0x01 ID, 0x02 baud rate code (EditBaudrate),
        /// 0x04 parity (EditParity), 0x08 response time.
        /// </summary>
        public ushort SystemWRITE(byte id, byte option, byte newId, byte baudrate, byte parity, byte responseTime)
        {
            return exchange(id, SendCmd.SystemWRITE, option, new byte[] { newId, baudrate, parity, responseTime }, 0, out _);
        }

        public ushort setId(byte id, byte newId)
        {
            return SystemWRITE(id, 0x01, newId, 0, 0, 0);
        }

        /// <summary>
        /// baudrate in bits per second; a rate with no EditBaudrate code is not sent.
        /// </summary>
        public ushort setBaudrate(byte id, int baudrate)
        {
            EditBaudrate code;
            if (!Enum.TryParse("_" + baudrate, out code))
                return (ushort)ComError.FormatError;
            return SystemWRITE(id, 0x02, 0, (byte)code, 0, 0);
        }

        /// <summary>
        /// Clears the error registers, ErrorStatus to ErrorRamAccess.
        /// </summary>
        public ushort resetFullStatus(byte id)
        {
            return memWrite(id, (int)RamAddrList.ErrorStatus, 0, new byte[6]);
        }
    }
}
