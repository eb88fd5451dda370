/*
 * Groups PmxMotor objects on one link and updates them together with frames to ID 0xFE, sent
 * through the first motor's Comm without reading a reply. sendMotorGoalPosition clears each
 * motor's runProfileFlg and writes every goal position into one frame from GoalCommandValue1. It
 * then writes ControlMode when all motors share one non-Position mode, and TorqueSwitch when all
 * share Hold. runMotorProfile writes 0x8000 into the same slots. Both send methods return at once
 * on an empty group.
 */
namespace PMX
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Numerics;
    using System.Collections.Generic;

    /// <summary>
    /// PMX_Motor를 묶어서 처리하는 그룹 클래스.
    /// </summary>
    public class PmxGroupSync : IDisposable
    {
        /// <summary>
        /// List order sets the order of values in the group frames; Add and AddRange accept
        /// duplicate IDs, which _IsIDCheck detects.
        /// </summary>
        private List<PmxMotor> motors = new List<PmxMotor>();
        /// <summary>
        /// None is 0, so by default the second start byte goes out unchanged.
        /// </summary>
        private PmxGroupSyncType _transactionType = PmxGroupSyncType.None;

        private bool disposedValue = false; // 중복 호출을 검색하려면
        /// <summary>
        /// Passes false, so the finalizer only marks the object disposed and leaves the list alone.
        /// </summary>
        ~PmxGroupSync()
        {
            this.Dispose(disposing: false);
        }

        public PmxGroupSync()
        {
        }

        public PmxGroupSync(PmxGroupSyncType transactionType)
        {
            _transactionType = transactionType;
        }

        /// <summary>
        /// Copies the elements in order; a null array throws when the loop starts.
        /// </summary>
        public PmxGroupSync(PmxMotor[] In_PMX)
        {

            foreach (var motor in In_PMX)
            {
                motors.Add(motor);
            }
        }

        public PmxGroupSyncType transactionType
        {
            set { _transactionType = value; }
            get { return _transactionType; }
        }

        // ID 중복 체크
        public Boolean _IsIDCheck()
        {
            // Compares every pair once and returns true at the first shared ID. For IDs 1, 2, 1,
            // the pair i = 0, j = 2 matches; zero or one motor gives false.
            for (int i = 0; i < motors.Count; i++)
            {
                for (int j = i + 1; j < motors.Count; j++)
                {
                    if (motors[i].Id == motors[j].Id)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 인스턴스 List에 Add 함수.
        /// </summary>
        /// <param name="In_pmx"></param>
        public void Add(PmxMotor In_pmx)
        {
            motors.Add(In_pmx);
        }

        /// <summary>
        /// 인스턴스 List에 AddRange 함수.
        /// </summary>
        /// <param name="In_pmx"></param>
        public void AddRange(PmxMotor[] In_pmx)
        {
            foreach (var motor in In_pmx)
            {
                motors.Add(motor);
            }
        }

        /// <summary>
        /// GroupSync 클래스에 추가된 모터에 목표 위치를 전송할 때 하는 처리 함수
        /// </summary>
        public void sendMotorGoalPosition()
        {
            // The frames take the link and start bytes from motors[0], so an empty group returns
            // before building any.
            if (motors.Count == 0) return;

            foreach (var motor in motors)
            {
                motor.runProfileFlg = false;
            }

            int i = 0;
            List<Byte> txBuf;

            //RAM Write Goal Position
            var bGoalPosition = new Byte[2 * motors.Count + 64];
            // Scratch buffers for the mode frames; only the first i bytes of each are sent.
            var bControl = new Byte[64];
            var bTorque = new Byte[64];

            txBuf = new List<byte>();

            bGoalPosition[i++] = motors[0].Comm.txStartByte1;
            bGoalPosition[i++] = (Byte)(motors[0].Comm.txStartByte2 + (Byte)_transactionType);
            // The 0xFE ID addresses the frame to every motor on the line.
            bGoalPosition[i++] = 0xfe;
            // The length counts 7 header bytes plus 2 per motor. For 3 motors that is 13. The
            // value is cast to a byte, so very large groups wrap.
            bGoalPosition[i++] = (Byte)((2 * motors.Count) + 7);
            bGoalPosition[i++] = (Byte)SendCmd.MemWRITE;
            // Address low byte, then high byte: 700 gives 0xBC and 0x02.
            bGoalPosition[i++] = (byte)((int)RamAddrList.GoalCommandValue1 % 256);
            bGoalPosition[i++] = (byte)((int)RamAddrList.GoalCommandValue1 / 256);

            foreach (var motor in motors)
            {
                // Each goal goes out low byte first, two bytes per motor.
                bGoalPosition[i++] = (byte)(motor.CmdGoalPosition % 256);
                bGoalPosition[i++] = (byte)(motor.CmdGoalPosition >> 8);
            }

            txBuf.AddRange(bGoalPosition.Take(i));
            motors[0].Comm.synchronizeNoRead(txBuf);
            txBuf.Clear();

            // _getMotorControlMode returns Position on mixed modes, so this write happens only
            // when all motors share one mode other than Position.
            if (this._getMotorControlMode() != ControlMode.Position)
            {
                var dataList = _getMotorControlModeMemWriteList();

                i = 0;
                // The list holds at most one frame. Bytes 2 to 8 (ID, length 9, command, address,
                // two mode bytes) follow fresh start bytes, giving 9 bytes to match the length
                // byte.
                foreach (var data in dataList)
                {
                    bControl[i++] = motors[0].Comm.txStartByte1;
                    bControl[i++] = (Byte)(motors[0].Comm.txStartByte2 + (Byte)_transactionType);
                    bControl[i++] = data[2];
                    bControl[i++] = data[3];
                    bControl[i++] = data[4];
                    bControl[i++] = data[5];
                    bControl[i++] = data[6];
                    bControl[i++] = data[7];
                    bControl[i++] = data[8];

                    txBuf.AddRange(bControl.Take(i));
                    motors[0].Comm.synchronizeNoRead(txBuf);
                    txBuf.Clear();
                }
            }

            // Sent only when every motor is in Hold; a mixed group reports Control.
            if (this._getMotorTorqueMode() == TorqueSwitchType.Hold)
            {
                var dataList = _getMotorTorqueSwitchMemWriteList();

                i = 0;
                foreach (var data in dataList)
                {
                    bTorque[i++] = motors[0].Comm.txStartByte1;
                    bTorque[i++] = (Byte)(motors[0].Comm.txStartByte2 + (Byte)_transactionType);
                    bTorque[i++] = data[2];
                    bTorque[i++] = data[3];
                    bTorque[i++] = data[4];
                    bTorque[i++] = data[5];
                    bTorque[i++] = data[6];
                    bTorque[i++] = data[7];
                    bTorque[i++] = data[8];

                    txBuf.AddRange(bTorque.Take(i));
                    motors[0].Comm.synchronizeNoRead(txBuf);
                    txBuf.Clear();
                }
            }
        }

        public void runMotorProfile()
        {
            if (motors.Count == 0) return;

            List<Byte> txBuf = new List<Byte>();
            
            var bRunProfile = new Byte[7];

            bRunProfile[0] = this.motors[0].Comm.txStartByte1;
            // Unlike the other frames, this start byte has no transaction type added.
            bRunProfile[1] = this.motors[0].Comm.txStartByte2;
            bRunProfile[2] = 0xFE;
            // Counts 7 header bytes plus 2 per motor, the same as the goal-position frame; 3
            // motors give 13.
            bRunProfile[3] = (byte)(bRunProfile.Length + this.motors.Count * 2);
            bRunProfile[4] = (byte)SendCmd.MemWRITE;
            bRunProfile[5] = (byte)((int)RamAddrList.GoalCommandValue1 % 256);
            bRunProfile[6] = (byte)((int)RamAddrList.GoalCommandValue1 / 256);

            txBuf.AddRange(bRunProfile);

            // Each motor's slot gets 0x00, then 0x80, the value 0x8000 sent low byte first.
            for (int i = 0; i < this.motors.Count; i++)
            {
                txBuf.Add(0x00);
                txBuf.Add(0x80);
            }

            this.motors[0].Comm.synchronizeNoRead(txBuf);
            txBuf.Clear();
        }

        /// <summary>
        /// Returns the shared mode, or Position when any motor differs; Speed, Speed, Current gives
        /// Position. First() throws on an empty list, which the public callers rule out.
        /// </summary>
        private ControlMode _getMotorControlMode()
        {
            var modes = this.motors.Select(pmx => pmx.ControlMode);
            var mode = modes.First();

            bool modeConformity = true;
            foreach (var tmpMode in modes)
            {
                if (mode != tmpMode) { modeConformity = false; }
            }

            return modeConformity ? mode : ControlMode.Position;
        }

        /// <summary>
        /// Same rule for torque modes, falling back to Control when they differ.
        /// </summary>
        private TorqueSwitchType _getMotorTorqueMode()
        {
            var modes = this.motors.Select(pmx => pmx.TorqueMode);
            var mode = modes.First();

            bool modeConformity = true;
            foreach (var tmpMode in modes)
            {
                if (mode != tmpMode) { modeConformity = false; }
            }

            return modeConformity ? mode : TorqueSwitchType.Control;
        }

        /// <summary>
        /// Builds an 11-byte write to ControlMode (501, sent as 0xF5, 0x01) with the motor's
        /// current and next modes, then the address again at bytes 9 and 10.
        /// </summary>
        private byte[] _getMotorControlModeMemWriteList(PmxMotor pmx)
        {
            byte[] result = new byte[11];
            
            result[0] = pmx.Comm.txStartByte1;
            result[1] = (byte)(pmx.Comm.txStartByte2 + (Byte)_transactionType);
            result[2] = 0xFE;
            // Length 9 counts bytes 0 to 8, the only ones the caller copies.
            result[3] = 0x09;
            result[4] = (byte)SendCmd.MemWRITE;
            result[5] = (byte)((int)RamAddrList.ControlMode % 256);
            result[6] = (byte)((int)RamAddrList.ControlMode / 256);
            result[7] = (byte)pmx.ControlMode;
            result[8] = (byte)pmx.NextControlMode;

            result[9] = (byte)((int)RamAddrList.ControlMode % 256);
            result[10] = (byte)((int)RamAddrList.ControlMode / 256);
            
            return result;
        }

        /// <summary>
        /// Same layout for TorqueSwitch (500, sent as 0xF4, 0x01) with the current and next torque
        /// modes.
        /// </summary>
        private byte[] _getMotorTorqueSwitchMemWriteList(PmxMotor pmx)
        {
            byte[] result = new byte[11];

            result[0] = pmx.Comm.txStartByte1;
            result[1] = (byte)(pmx.Comm.txStartByte2 + (Byte)_transactionType);
            result[2] = 0xFE;
            result[3] = 0x09;
            result[4] = (byte)SendCmd.MemWRITE;
            result[5] = (byte)((int)RamAddrList.TorqueSwitch % 256);
            result[6] = (byte)((int)RamAddrList.TorqueSwitch / 256);
            result[7] = (byte)pmx.TorqueMode;
            result[8] = (byte)pmx.NextTorqueMode;

            result[9] = (byte)((int)RamAddrList.TorqueSwitch % 256);
            result[10] = (byte)((int)RamAddrList.TorqueSwitch / 256);
            return result;
        }

        /// <summary>
        /// Builds a frame for the first motor whose mode is not Position; the break keeps at most
        /// one entry, and an all-Position group gives an empty list.
        /// </summary>
        private List<byte[]> _getMotorControlModeMemWriteList()
        {
            List<byte[]> dataList = new List<byte[]>();

            foreach(var mode in this.motors.Select(pmx=>pmx.ControlMode))
            {
                if(mode != ControlMode.Position)
                {
                    dataList.Add(_getMotorControlModeMemWriteList(this.motors.Where(pmx => pmx.ControlMode == mode).First()));
                    break;
                }
            }
                        
            return dataList;
        }

        /// <summary>
        /// Same scan for the first motor in Hold.
        /// </summary>
        private List<byte[]> _getMotorTorqueSwitchMemWriteList()
        {
            List<byte[]> dataList = new List<byte[]>();

            foreach (var mode in this.motors.Select(pmx => pmx.TorqueMode))
            {
                if (mode == TorqueSwitchType.Hold)
                {
                    dataList.Add(_getMotorTorqueSwitchMemWriteList(this.motors.Where(pmx => pmx.TorqueMode == mode).First()));
                    break;
                }
            }

            return dataList;
        }

        public virtual void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// Clears the list only on an explicit Dispose; the flag makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue == false)
            {
                if (disposing)
                {
                    motors.Clear();
                }

                disposedValue = true;
            }
        }
    }
    
    /// <summary>
    /// Added to the second start byte of group frames, so it raises that byte by 0 to 3.
    /// </summary>
    public enum PmxGroupSyncType
    {
        None = 0,
        Torque = 1,
        Encoder = 2,
        Position = 3,
    }
}
