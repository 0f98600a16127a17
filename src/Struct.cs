using System;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;

namespace DeviceUpdater
{
    /// <summary>
    /// The field layout here defines the byte layout written to the pipe, and the reader must use
    /// the same layout.
    /// </summary>
    struct progressdata
    {
        public byte revserd;
        public byte result;
        public byte step;
        public float progresss;
    }

    class PipeClient
    {
        private volatile string PipeName = "";
        private progressdata SendStr;
        private int TimeOut;
        private Thread thread;
        /// <summary>
        /// The mutex is static, so it is shared by every PipeClient instance.
        /// </summary>
        private static Mutex m = new Mutex();
        public PipeClient()
        {
            if (Common.GetRunMode() == true)
            {
                thread = new Thread(this.run);
                thread.Start();
            }
        }

        /// <summary>
        /// This thread keeps resending the latest data for as long as a PipeName is set; until Send
        /// is called, it spins.
        /// </summary>
        public void run()
        {
            byte[] dataArray;
            while (true)
            {
                if (PipeName != "")
                {
                    if (Common.GetRunMode() == true)
                    {
                        if (m.WaitOne() == true)
                        {
                            //Using for wite communication pipe 
                            try
                            {
                                dataArray = StrutsToBytesArray(SendStr);
                                //Creat Pipe
                                NamedPipeClientStream pipeclient = new NamedPipeClientStream(".", PipeName, PipeDirection.Out, PipeOptions.Asynchronous);
                                // Connect throws TimeoutException if the server does not connect
                                // within TimeOut milliseconds, and IOException if the pipe is busy
                                // or broken; the mutex is released in those cases as well.
                                pipeclient.Connect(TimeOut);

                                if (pipeclient.IsConnected)
                                {
                                    pipeclient.BeginWrite(dataArray, 0, dataArray.Length, AsyncSend, pipeclient);
                                }
                                m.ReleaseMutex();
                            }
                            catch (Exception ex) when (ex is TimeoutException || ex is System.IO.IOException)
                            {
                                m.ReleaseMutex();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the latest values are stored; the run loop picks them up and sends them.
        /// </summary>
        public void Send(progressdata SendStr, string PipeName, int TimeOut)
        {
            this.PipeName = PipeName;
            this.SendStr = SendStr;
            this.TimeOut = TimeOut;
        }

        /// <summary>
        /// This callback finishes the write and closes the pipe; an error is ignored, and the pipe
        /// is closed then too.
        /// </summary>
        private void AsyncSend(IAsyncResult iar)
        {
            // Get the pipe
            NamedPipeClientStream pipeStream = (NamedPipeClientStream)iar.AsyncState;
            try
            {
                // End the write
                pipeStream.EndWrite(iar);
                pipeStream.Flush();
                pipeStream.Close();
                pipeStream.Dispose();
            }
            catch (Exception)
            {
                pipeStream.Dispose();
            }
        }

        /// <summary>
        /// Copies the struct's marshalled bytes into an array. For example, three bytes plus a
        /// float gives a size of 8 once padding is included.
        /// </summary>
        public static byte[] StrutsToBytesArray(object structObj)
        {
            //得到结构体的大小
            int size = Marshal.SizeOf(structObj);
            //创建byte数组
            byte[] bytes = new byte[size];
            //分配结构体大小的内存空间
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将结构体拷到分配好的内存空间
            Marshal.StructureToPtr(structObj, structPtr, false);
            //从内存空间拷到byte数组
            Marshal.Copy(structPtr, bytes, 0, size);
            //释放内存空间
            Marshal.FreeHGlobal(structPtr);
            //返回byte数组
            return bytes;
        }
    }
}
