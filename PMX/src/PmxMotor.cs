namespace PMX
{
    /// <summary>
    /// One motor of a PmxGroupSync: its ID, the transport it is reached through, its goal position
    /// and the modes the group writes for it.
    /// </summary>
    public class PmxMotor
    {
        public byte Id { get; set; }
        public PmxSerialClass Comm { get; set; }
        public short CmdGoalPosition { get; set; }
        public ControlMode ControlMode { get; set; } = ControlMode.Position;
        public ControlMode NextControlMode { get; set; } = ControlMode.Position;
        public TorqueSwitchType TorqueMode { get; set; } = TorqueSwitchType.Control;
        public TorqueSwitchType NextTorqueMode { get; set; } = TorqueSwitchType.Control;
        public bool runProfileFlg { get; set; }
    }
}
