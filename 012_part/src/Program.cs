/*
 * Talks to a servo over a serial port. It opens the port, reads system data and the serial number,
 * then rewrites the servo's ID, baud rate, parity and response time with SystemWRITE. Next it
 * restores the ID and speed with setId and setBaudrate, and after each speed change
 * setSerialParameters brings the host port in line. A failed read closes the port and ends the
 * run.
 */
using PMX;
using System;
using System.IO.Ports;
using System.Threading.Tasks;

class Program
{
    static async Task Main(string[] args)
    {
        PmxSerialClass pmx = new PmxSerialClass();

        //COMポート名
        //* Ubuntu等、Linuxの場合には、 "/dev/ttyUSB0"等になります。
        //* Macの場合は 　"/dev/tty.usbserial-XXXX"等になります。
        string comName = "COM3";

        //シリアル通信のボーレートは、デフォルトでは 115200bps[bit per second]です。
        int pmxBaudrate = 115200;

        //シリアルポートのタイムアウト値[ms]
        int pmxTimeout = 1000;

        //サーボID
        byte ServoID = 0;

        //log出力を無効にします。
        pmx.logOutput = false;

        //シリアルポートを開く
        bool openFlag = pmx.open(comName, pmxBaudrate, Parity.None, pmxTimeout);

        // A failed open ends the process with exit code 0, so nothing below runs.
        if (!openFlag)
        {
            Console.WriteLine("Serial not open. Exit program");
            //シリアルポートオープン失敗
            System.Environment.Exit(0);
        }
        else
        {
            Console.WriteLine("Serial Connect success");
        }

        // SYSTEM用のREAD命令を使用して、基礎的な情報を得る
        //---------------------------------------------------->
        Console.WriteLine("SystemREADでデータを取得します");

        byte[] systemReadByte;
        //SystemREADを使用して取得する
        ushort flag = pmx.SystemREAD(ServoID, out systemReadByte);

        // A return of 0 is treated as success; any other value is printed in hex and the run stops
        // after closing the port.
        if (flag == 0)
        {
            // シリアル番号取得
            uint serialNum = BitConverter.ToUInt32(systemReadByte, 0);

            Console.WriteLine("シリアル番号:{0}", serialNum);

            // モデル番号+シリーズ
            uint modelFullNum = BitConverter.ToUInt32(systemReadByte, 4);
            Console.WriteLine("製品番号:{0},{1}", modelFullNum, modelFullNum.ToString("x"));

            // モデル番号
            ushort modelNum = BitConverter.ToUInt16(systemReadByte, 4);
            Console.WriteLine("モデル番号:{0},{1}", modelNum, modelNum.ToString("x"));

            // シリーズ
            ushort seriesNum = BitConverter.ToUInt16(systemReadByte, 6);
            Console.WriteLine("シリーズ:{0},{1}", seriesNum, seriesNum.ToString("x"));

            // ファームウェアバージョン
            Console.WriteLine("ファームウェアバージョン:{0} {1} {2} {3}", systemReadByte[11], systemReadByte[10], systemReadByte[9], systemReadByte[8]);

            // 応答時間
            Console.WriteLine("応答時間:{0}", systemReadByte[12]);

        }
        else
        {
            Console.WriteLine("Error = 0x{0}", flag.ToString("x"));
            Console.WriteLine("エラーだったため以降の処理は中止しました");

            pmx.close();
            return;
        }

        //getSerialNumberを使用して、シリアル番号を取得
        byte[] serialByteNum;
        flag = pmx.getSerialNumber(ServoID, out serialByteNum);
        if (flag == 0)
        {
            uint getSerialNum = BitConverter.ToUInt32(serialByteNum, 0);

            Console.WriteLine("GetSerialNumberでもシリアル番号を取得できます:{0}", getSerialNum);
        }
        else
        {
            Console.WriteLine("シリアル番号が取得できないので終了します>> 0x{0}", flag.ToString("x"));
            pmx.close();
            return;
        }
        //---------------------------------------------------->
        Console.WriteLine("SystemWRITEを使用してID等を書き変えます");
        // ここから SYSTEM用のWRITE命令を使用いて、ID等を書き込む
        //---------------------------------------------------->
        //今のID
        byte nowID = ServoID;
        //新しいID
        byte newID = 2;
        //新しいBaudrate
        byte newBaudrateVal = 0x07;
        // Host-side speed paired with newBaudrateVal; it is applied after SystemWRITE, whose flag
        // is only printed, not checked.
        int newBaudrate = 3000000;//3mbps
        //新しいパリティー
        byte newParity = 0x00;
        //新しいレスポンスタイム(レスポンスウェイト)
        byte newRespTime = 0x32;

        byte option = 0x0f;

        // Addresses the servo by its current ID; afterwards later calls must use newID and the new
        // speed.
        flag = pmx.SystemWRITE(nowID, option, newID, newBaudrateVal, newParity, newRespTime);

        //SystemWRITEを実行後はボーレートが変わるのでシリアル通信の設定を変更する
        Console.WriteLine("SerialWRITE flag >> 0x{0}", flag.ToString("x"));

        await Task.Delay(500);

        // Without switching the host to the speed just written, the following setId would go out
        // at the old speed.
        pmx.setSerialParameters(newBaudrate, Parity.None, 1000);

        // setId is sent to newID because SystemWRITE gave the servo that ID.
        Console.WriteLine("SetId関数を使って書き換えたIDを元に戻します");

        //setId関数を使って書き換えたIDを元に戻す
        flag = pmx.setId(newID, nowID);
        Console.WriteLine("setId flag >> 0x{0}", flag.ToString("x"));

        await Task.Delay(500);

        Console.WriteLine("setBaudrate関数を使って元の通信速度に戻します");

        //setBaudrate関数でACTUATORの通信速度を切り替えます。
        flag = pmx.setBaudrate(ServoID, pmxBaudrate);

        Console.WriteLine("setBaudrate flag >> 0x{0}", flag.ToString("x"));

        await Task.Delay(500);

        // Returns the host port to the original speed so it matches the servo after setBaudrate.
        pmx.setSerialParameters(pmxBaudrate, Parity.None, 1000);

        //シリアルポートを閉じる
        pmx.close();
    }
}
