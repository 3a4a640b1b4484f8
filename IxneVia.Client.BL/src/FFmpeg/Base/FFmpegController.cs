/*
 * Prepares the native FFmpeg libraries and frees wrapper objects by type. The constructor has to
 * run before any other FFmpeg call, and FreeAuto sends each argument to its matching release call.
 */
using System;
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;

namespace FFmpeg.Base
{
    public class FFmpegController
    {
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);      

        public FFmpegController(string dllPath)
        {
            // Has to come before the registration calls so that Windows searches dllPath when the
            // first FFmpegInvoke call loads the libraries.
            SetDllDirectory(dllPath);

            FFmpegInvoke.av_register_all();
            FFmpegInvoke.avcodec_register_all();
            FFmpegInvoke.avdevice_register_all();
            FFmpegInvoke.avfilter_register_all();
            FFmpegInvoke.avformat_network_init();
        }

        public static unsafe void FreeAuto(params object[] objs)
        {
            foreach (var obj in objs)
            {
                // A null argument ends the whole loop, so objects listed after it are not freed.
                if (obj == null)
                {
                    return;
                }
                else if (obj is SByteBuffer)
                {
                    AV.FreeDirectly(((SByteBuffer)obj).NativeObj);
                }
                else if (obj is AVPacket)
                {
                    AV.FreePacket((AVPacket)obj);
                }
                else if (obj is AVFrame)
                {
                    AV.FreeDirectly(((AVFrame)obj).NativeObj);
                }
                else if (obj is SWSContext)
                {
                    SWS.FreeContext((SWSContext)obj);
                }
                else
                {
                    throw new Exception("You can not use FreeAuto on " + obj.GetType()); 
                }
            }
        }
    }
}
