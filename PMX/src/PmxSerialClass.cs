using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.IO.Ports;

namespace PMX
{
    /// <summary>
    /// Serial transport for the motors. Every exchange is guarded by a busy flag, so a second call
    /// made while one is in progress returns false instead of interleaving bytes on the line.
    /// </summary>
    public class PmxSerialClass : PmxBase
    {
        private SerialPort pmxSerial;
        private string _pmxComName;
        private bool _isSynchronize = false;
        private bool _logOutput = false;
        /// <summary>
        /// These two fields only hold constructor values. The port itself takes its settings from
        /// open().
        /// </summary>
        private long _baudrate = 115200;
        private Int32 _timeout = 100;

        public PmxSerialClass()
        {
            _isSynchronize = false;
        }

        public PmxSerialClass(String comName, long baudrate = 115200, Int32 timeout = 100)
        {
            _pmxComName = comName;
            _baudrate = baudrate;
            _timeout = timeout;

            _isSynchronize = false;
        }

        public bool logOutput
        {
            get
            {
                return _logOutput;
            }
            set
            {
                _logOutput = value;
            }
        }

        /// <summary>
        /// 데이터 송신용. Serial Data 송신 방식 동기화.
        /// </summary>
        /// <param name="txBuf"></param>
        private void synchronizeWrite(List<Byte> txBuf)
        {
            // TxBuffer 로깅
            if (_logOutput == true)
            {
                Console.WriteLine("tx>> " + BitConverter.ToString(txBuf.ToArray()));
            }

            var d = txBuf.ToArray();
            pmxSerial.DiscardInBuffer();
            pmxSerial.Write(d, 0, d.Length);
        }

        /// <summary>
        /// 데이터 송수신용 스레드 처리.
        /// </summary>
        /// <param name="txBuf">송신 버퍼 - List<Byte></param>
        /// <param name="rxBuf">수신 버퍼 - List<Byte></param>
        /// <param name="rxLen">수신 바이트 길이</param>
        /// <returns></returns>
        public override bool synchronize(List<byte> txBuf, out List<byte> rxBuf, int rxLen)
        {
            rxBuf = new List<Byte>();

            // This flag is a plain bool, not a lock, so it only rejects overlapping calls. It does
            // not make concurrent threads safe.
            if (_isSynchronize == false)
            {
                _isSynchronize = true;

                try
                {
                    pmxSerial.DiscardInBuffer();
                    synchronizeWrite(txBuf);

                    // ReadByte blocks until a byte arrives or ReadTimeout expires. On expiry the
                    // exception is caught below.
                    for (int i = 0; i < rxLen; i++)
                    {
                        rxBuf.Add((byte)pmxSerial.ReadByte());
                    }
                    // Drops anything past rxLen so extra bytes cannot be taken as the start of the
                    // next reply.
                    pmxSerial.DiscardInBuffer();
                    _isSynchronize = false;
                }
                catch (Exception)
                {
                    // The flag must be cleared on failure too, or every later call would be
                    // refused.
                    _isSynchronize = false;
                    return false;
                }

                // RxBuffer 로깅
                if (_logOutput == true)
                {
                    Console.WriteLine("rx<< " + BitConverter.ToString(rxBuf.ToArray()));
                }

                return true;
            }
            else
            {
                //error
                return false;
            }
        }

        /// <summary>
        /// 데이터 송수신용 스레드 처리. 
        /// 수신 버퍼에서 받아야 할 바이트 수를 4번째 Byte를 보고 파악하고 그 만큼만 가져옴.
        /// 해서 읽기 처리 후 버퍼에 쓰레기 값이 생기지 않도록 함
        /// </summary>
        /// <param name="txBuf">송신 버퍼 - List<Byte></param>
        /// <param name="rxBuf">수신 버퍼 - List<Byte></param>
        /// <returns></returns>
        public override bool synchronizeVariableRead(List<byte> txBuf, ref List<byte> rxBuf)
        {
            if (_isSynchronize == false)
            {
                _isSynchronize = true;

                byte[] dH = new byte[6];
                int all;
                byte[] dD;
                try
                {
                    pmxSerial.DiscardInBuffer();
                    synchronizeWrite(txBuf);

                    // The first 6 bytes are always read. They include the length byte.
                    for (int i = 0; i < 6; i++)
                    {
                        dH[i] = (byte)pmxSerial.ReadByte();
                    }
                }
                catch (Exception)
                {
                    _isSynchronize = false;
                    return false;
                }

                // The length byte counts the whole reply, header included. For example, a value of
                // 10 means 4 more bytes follow the 6 already read; one below 6 fails the read.
                all = dH[3];

                try
                {
                    dD = new byte[all - 6];
                    for (int i = 0; i < all - 6; i++)
                    {
                        dD[i] = (byte)pmxSerial.ReadByte();
                    }
                    pmxSerial.DiscardInBuffer();
                }
                catch (Exception)
                {
                    _isSynchronize = false;
                    return false;
                }

                // rxBuf is filled only after both reads succeed, so a failed call leaves it as it
                // was.
                rxBuf.AddRange(dH);
                rxBuf.AddRange(dD);

                // RxBuffer 로깅
                if (_logOutput == true)
                {
                    Console.WriteLine("rx<< " + BitConverter.ToString(rxBuf.ToArray()));
                }

                _isSynchronize = false;
                return true;
            }
            else
            {
                //error
                return false;
            }
        }

        /// <summary>
        /// 데이터 송수신용 스레드 처리. 
        /// </summary>
        /// <param name="txBuf">송신 버퍼 - List<Byte></param>
        /// <returns></returns>
        public bool synchronizeNoRead(List<byte> txBuf)
        {
            if (_isSynchronize == false)
            {
                _isSynchronize = true;
                try
                {
                    pmxSerial.DiscardInBuffer();
                    synchronizeWrite(txBuf);
                }
                finally
                {
                    // A write that throws still frees the line for the next call.
                    _isSynchronize = false;
                }
                return true;
            }
            else
            {
                //error
                return false;
            }
        }

        /// <summary>
        /// Serial Port의 파라메터 변경 메서드
        /// </summary>
        /// <param name="baudrate">보레이트</param>
        /// <param name="parity">패리티</param>
        /// <param name="timeout">타임아웃</param>
        public void setSerialParameters(int baudrate, System.IO.Ports.Parity parity = Parity.None, int timeout = 1000)
        {
            pmxSerial.BaudRate = baudrate;
            pmxSerial.Parity = parity;
            pmxSerial.ReadTimeout = timeout;
        }

        /// <summary>
        /// 지정 Serial Port로 Open
        /// </summary>
        /// <param name="comName">포트 이름</param>
        /// <param name="baudrate">보레이트</param>
        /// <param name="parity">패리티</param>
        /// <param name="timeout">타임아웃</param>
        /// <returns></returns>
        public bool open(String comName, Int32 baudrate = 115200, System.IO.Ports.Parity parity = Parity.None, Int32 timeout = 1000)
        {
            if (pmxSerial == null)
            {
                // The port is created once. Later calls reuse it and reapply name, baud rate,
                // parity and timeout before opening.
                pmxSerial = new SerialPort(comName, baudrate, parity, 8, StopBits.One);
            }

            if (pmxSerial.IsOpen == false)
            {
                try
                {
                    // These are reassigned even right after construction, so a reused port picks
                    // up new arguments.
                    pmxSerial.PortName = comName;
                    pmxSerial.BaudRate = baudrate;
                    pmxSerial.Parity = parity;
                    pmxSerial.ReadTimeout = timeout;
                    // The port is 8 data bits with one stop bit. Only parity is configurable here.
                    pmxSerial.Open();
                    return true;
                }
                catch (Exception)
                {
                    // serial connect error
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 지정 Serial Port로 Close
        /// </summary>
        /// <returns></returns>
        public bool close()
        {
            if (pmxSerial != null)
            {
                try
                {
                    pmxSerial.Close();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Prints bytes as "([0x..][0x..])" with no trailing newline.
        /// </summary>
        public void logOutputPrint(List<byte> outputBytes)
        {
            Console.Write("(");
            for (int i = 0; i < outputBytes.Count; i++)
            {
                Console.Write("[0x{0}]", outputBytes[i].ToString("x"));
            }
            Console.Write(")");
        }

        public bool portIsOpen
        {
            get 
            { 
                if (pmxSerial != null)
                    return pmxSerial.IsOpen;
                else
                    return false; 
            }
        }
    }
}
