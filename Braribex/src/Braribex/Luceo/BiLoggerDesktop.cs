/*
 * Calls a native desktop BI library through P/Invoke. After Init, each event is built by StartLog,
 * any number of AddData calls and then EndLog, which sends and frees it. The native handle lives
 * in a single field, so events must be built one at a time and AddData belongs between StartLog
 * and EndLog. Flush, FlushAll and DeInit pass straight through.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Braribex.Luceo
{
    /// <summary>
    /// Wrapper of the native desktop BI logger library
    /// </summary>
    public sealed class BiLoggerDesktop: IBIHandler
    {
        private const string ImportName = "CSBIClientDLL";

        #region Native Methods

        /// <summary>
        /// Functions use the C calling convention, and string arguments are marshaled as
        /// null-terminated ANSI strings.
        /// </summary>
        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool BiLogger_Init(
            int version, 
            [MarshalAs(UnmanagedType.LPStr)] 
            string appId, 
            [MarshalAs(UnmanagedType.LPStr)]
            string path);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BiLogger_SetEnvironment(
            [MarshalAs(UnmanagedType.LPStr)]
            string env);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr BiLogger_Log(
            [MarshalAs(UnmanagedType.LPStr)]
            string category);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BiLogger_AddDataInt(
            IntPtr logger, 
            [MarshalAs(UnmanagedType.LPStr)]
            string key, 
            int value);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BiLogger_AddDataLong(
            IntPtr logger, 
            [MarshalAs(UnmanagedType.LPStr)]
            string key, 
            long value);

        /// <summary>
        /// With no MarshalAs attribute, this bool and the return of BiLogger_Init use the default
        /// 4-byte BOOL marshaling.
        /// </summary>
        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BiLogger_AddDataBool(
            IntPtr logger, 
            [MarshalAs(UnmanagedType.LPStr)]
            string key, 
            bool value);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BiLogger_AddDataDouble(
            IntPtr logger, 
            [MarshalAs(UnmanagedType.LPStr)]
            string key, 
            double value);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BiLogger_AddDataString(
            IntPtr logger, 
            [MarshalAs(UnmanagedType.LPStr)]
            string key, 
            [MarshalAs(UnmanagedType.LPStr)]
            string value);

        /// <summary>
        /// Sends the event and releases the native logger, so the handle must not be used
        /// afterwards.
        /// </summary>
        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BiLogger_SendAndFree(IntPtr logger);

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BiLogger_Flush();

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BiLogger_FlushAll();

        [DllImport(ImportName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void BiLogger_Deinit();

        #endregion

        #region Members

        private const string AppId = "com.vive.video";
        /// <summary>
        /// When true, Init switches the native logger to the stage environment.
        /// </summary>
        private bool _isStage;

        /// <summary>
        /// Native handle for the event in progress, set by StartLog and cleared by EndLog.
        /// </summary>
        private IntPtr _currentLogger;

        #endregion

        #region IBIHandler Impl.

        public bool Init(int version, string path)
        {
            // The app ID is fixed in this class; only the version and path come from the caller.
            var result = BiLogger_Init(version, AppId, path);

            if(_isStage)
            {
                BiLogger_SetEnvironment("stage");
            }

            // Pending data is flushed right after init, whatever the init result.
            BiLogger_FlushAll();

            return result;
        }

        public void SetEnvironment(string env)
        {
            BiLogger_SetEnvironment(env);
        }

        public void StartLog(string category)
        {
            // Replaces the handle of any earlier event, so EndLog must be called before the next
            // StartLog.
            _currentLogger = BiLogger_Log(category);
        }

        public void AddData(string key, int value)
        {
            BiLogger_AddDataInt(_currentLogger, key, value);
        }

        public void AddData(string key, long value)
        {
            BiLogger_AddDataLong(_currentLogger, key, value);
        }

        public void AddData(string key, bool value)
        {
            BiLogger_AddDataBool(_currentLogger, key, value);
        }

        public void AddData(string key, double value)
        {
            BiLogger_AddDataDouble(_currentLogger, key, value);
        }

        public void AddData(string key, string value)
        {
            BiLogger_AddDataString(_currentLogger, key, value);
        }

        public void EndLog()
        {
            BiLogger_SendAndFree(_currentLogger);
            // Zeroing the handle means a later AddData without StartLog passes a null pointer
            // rather than the freed one.
            _currentLogger = IntPtr.Zero;
        }

        public void Flush()
        {
            BiLogger_Flush();
        }

        public void FlushAll()
        {
            BiLogger_FlushAll();
        }

        public void DeInit()
        {
            BiLogger_Deinit();
        }

        #endregion
    }
}
