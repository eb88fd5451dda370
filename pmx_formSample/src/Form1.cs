/*
 * Drives a motor unit over one serial port through a single PmxSerialClass instance that all
 * handlers share. The connect button opens the fixed port at the baud rate chosen in the combo
 * box. Each motor button checks portIsOpen, reads the ID, sends its command and passes the
 * returned status word to checkStatus, which writes the result to textLabel. Changing the baud
 * rate while connected reapplies the serial parameters, and closing the form closes the port.
 */
using System;
using System.Windows.Forms;


using PMX;
using System.IO.Ports;

namespace pmx_formSample
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Every handler uses this one object, so motor buttons only show the not-open message
        /// until open succeeds.
        /// </summary>
        PmxSerialClass pmx = new PmxSerialClass();
        /// <summary>
        /// Nothing in the form changes the port name; the constructor only displays it in comLabel.
        /// </summary>
        string comName = "COM4";

        // コンストラクタ
        public Form1()
        {
            // InitializeComponentメソッドは、Visual Studioによって自動生成されたコード
            InitializeComponent();

            // Must follow InitializeComponent, because baudrateComboBox is created there.
            InitializeComboBox();

            // COMポート名を表示
            comLabel.Text= comName;
        }

        private void InitializeComboBox()
        {
            // Order matters: SelectedIndex 1 below selects 115200. Items are stored as boxed ints,
            // which is why handlers cast SelectedItem back with (int).
            int[] baudrateArray = { 57600, 115200, 625000, 1000000, 1250000, 1500000, 2000000, 3000000 };
            foreach (int baudrate in baudrateArray)
            {
                baudrateComboBox.Items.Add(baudrate);
            }

            //初期値
            baudrateComboBox.SelectedIndex = 1;

            // Subscribed after the initial index is set, so the default selection does not call
            // setSerialParameters.
            baudrateComboBox.SelectedIndexChanged += new EventHandler(baudrateComboBox_SelectedIndexChanged);
        }

        // 通信ステータスの表示
        private void checkStatus(UInt16 status, byte id)
        {
            // Decoded by bits: 0 is success and 0xff00 means no reply. Any set bit in the low byte
            // is an error returned by the motor; for example, 0x0004 prints "0x4". Other nonzero
            // values fall through to the generic message.
            if (status == 0)
                textLabel.Text = "正常に通信できました。";
            else if (status == 0xff00)
                textLabel.Text = "データが返ってきませんでした。";
            // 通信はできたが、エラーを返してきた場合
            else if ((status & 0x00ff) != 0)
            {
                textLabel.Text = string.Format("エラーが返ってきました。（0x{0}）", status.ToString("x"));
                // Called for the same ID after the message is shown; its return value is ignored.
                pmx.resetFullStatus(id);
            }
            else
                textLabel.Text = "通信が異常です。";
        }

        // 接続ボタン
        private void openButton_Click(object sender, EventArgs e)
        {
            int baudrate = (int)baudrateComboBox.SelectedItem;
            bool ret = pmx.open(comName, baudrate, Parity.None, 1000);
            if (ret == false)
            {
                MessageBox.Show("接続できませんでした。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                textLabel.Text = "接続できませんでした。";
            }
            else
            {
                textLabel.Text = "接続しました。";
            }
        }

        // 切断ボタン
        private void closeButton_Click(object sender, EventArgs e)
        {
            bool ret = pmx.close();
            if (ret == false)
            {
                MessageBox.Show("切断できませんでした。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                textLabel.Text = "切断しました。";
            }
        }

        // 終了時
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The return value is ignored, so the form closes whether or not close succeeds.
            pmx.close();
        }

        // Freeボタンが押されたら
        private void freeButton_Click(object sender, EventArgs e)
        {
            if (pmx.portIsOpen)
            {
                // Decimal.ToByte throws above 255, but the designer leaves this box at its default
                // 0–100 range.
                byte id = Decimal.ToByte(idNumericUpDown.Value);

                UInt16 status = pmx.setMotorFree(id);
                checkStatus(status, id);
            }
            else
            {
                textLabel.Text = "COMが開いていません。";
            }
        }

        // TorqueOnボタンが押されたら
        private void torqueOnButton_Click(object sender, EventArgs e)
        {
            if (pmx.portIsOpen)
            {
                byte id = Decimal.ToByte(idNumericUpDown.Value);

                UInt16 status = pmx.setMotorTorqueOn(id);
                checkStatus(status, id);
            }
            else
            {
                textLabel.Text = "COMが開いていません。";
            }

        }

        // SetPosボタンが押されたら
        private void setPosButton_Click(object sender, EventArgs e)
        {
            if (pmx.portIsOpen)
            {
                byte id = Decimal.ToByte(idNumericUpDown.Value);
                // The box is limited to −32767…32767, so ToInt16 cannot overflow.
                Int16 position = Decimal.ToInt16(positionNumericUpDown.Value);

                // 制御モードは位置
                UInt16 status1 = pmx.setControlMode(id, 1, 1);
                // 目標位置
                UInt16 status2 = pmx.setPosition(id, position);
                // A failed mode change shows too.
                checkStatus((UInt16)(status1 | status2), id);
            }
            else
            {
                textLabel.Text = "COMが開いていません。";
            }
        }

        // GetPosボタンが押されたら
        private void getPosButton_Click(object sender, EventArgs e)
        {
            if (pmx.portIsOpen)
            {
                byte id = Decimal.ToByte(idNumericUpDown.Value);
                Int16 position;

                UInt16 status = pmx.getPosition(id, out position);
                checkStatus(status, id);

                // The position is appended only on full success. It is in 0.01° units.
                if (status == 0)
                {
                    // 現在位置は、モータユニットの回転角度 0.01deg 単位。
                    double x = position * 0.01;
                    
                    // Appends to checkStatus's success text. The int cast truncates toward zero,
                    // so 9050 gives 90.5 and shows 90, while −9050 shows −90.
                    textLabel.Text += " position = " + ((int)x).ToString() + "°";
                }
            }
            else
            {
                textLabel.Text = "COMが開いていません。";
            }
        }

        private void baudrateComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            int baudrate = (int)baudrateComboBox.SelectedItem;
            // While closed, the new selection takes effect only at the next connect, when
            // openButton_Click reads SelectedItem.
            if (pmx.portIsOpen)
                pmx.setSerialParameters(baudrate, Parity.None, 1000);
        }
    }
}
