using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace EvteNex.ReaderFile.Utilitys.Ort
{
    /// <summary>
    /// 一个极简的 ONNX Runtime 推理封装。
    ///
    /// 为什么不直接用 NuGet 的 Microsoft.ML.OnnxRuntime：
    ///   这个包只有 x64 / ARM64 的原生库，没有 x86。本程序是 x86，
    ///   加载 dll 的那一刻就 BadImageFormat。
    /// 所以改为「自带一份 CPU 的 x86 onnxruntime.dll + 手动 P/Invoke」。
    ///
    /// 只用 ORT 稳定的 C 导出：OrtGetApiBase。它返回的 API 函数表按 C 结构体的
    /// 偏移定义，**新版本只会在末尾追加字段**，所以对任意构建好的版本，只要
    /// 版本号 ≥ 我们要的 ORT_API_VERSION，这几个下标就是对的。
    ///
    /// 下标说明（= C 结构体 OrtApi 的字段在结构体里的物理偏移 ÷ sizeof(void*)）：
    ///   见各 Idx_ 常量。
    /// </summary>
    public static class OrtApi
    {
        /// <summary>与 onnxruntime.dll 配套的 API 版本。必须把 dll 也一起换掉再换这个值。</summary>
        public const uint ApiVersion = 20;

        // ---------- OrtApi 函数表的下标（全部是 UnmanagedFunctionPointer 的**函数**指针，
        //            因此下标 × sizeof(void*) 才是到达该成员的字节偏移 ----------
        private const int Idx_GetErrorCode = 1;            // OrtErrorCode (*)(const OrtStatus*)
        private const int Idx_GetErrorMessage = 2;         // const char* (*)(const OrtStatus*)
        private const int Idx_CreateEnv = 3;               // OrtStatus* (*)(OrtLoggingLevel, const char*, OrtEnv**)
        private const int Idx_CreateSession = 7;           // OrtStatus* (*)(const OrtEnv*, const ORTCHAR_T* model, const OrtSessionOptions*, OrtSession**)
        private const int Idx_Run = 9;                     // OrtStatus* (*)(OrtSession*, const OrtRunOptions*, const char* const* inputNames,
                                                           //               const OrtValue* const* inputs, size_t inputCount,
                                                           //               const char* const* outputNames, size_t outputCount, OrtValue** outputs)
        private const int Idx_CreateSessionOptions = 10;   // OrtStatus* (*)(OrtSessionOptions**)
        private const int Idx_SetSessionGraphOptimizationLevel = 23;
        private const int Idx_SetIntraOpNumThreads = 24;
        private const int Idx_SessionGetInputCount = 30;   // OrtStatus* (*)(const OrtSession*, size_t*)
        private const int Idx_SessionGetOutputCount = 31;
        private const int Idx_SessionGetInputName = 36;    // OrtStatus* (*)(const OrtSession*, size_t index, OrtAllocator*, char**)
        private const int Idx_SessionGetOutputName = 37;
        private const int Idx_CreateTensorAsOrtValue = 48; // OrtStatus* (*)(OrtAllocator*, const int64_t* shape, size_t shapeLen, int elemType, OrtValue**)
        private const int Idx_GetTensorMutableData = 51;   // OrtStatus* (*)(OrtValue*, void** out)
        private const int Idx_GetDimensionsCount = 61;     // OrtStatus* (*)(const OrtTensorTypeAndShapeInfo*, size_t*)
        private const int Idx_GetDimensions = 62;          // OrtStatus* (*)(const OrtTensorTypeAndShapeInfo*, int64_t* dims, size_t dimsCount)
        private const int Idx_GetTensorShapeElementCount = 64;
        private const int Idx_GetTensorTypeAndShape = 65;  // OrtStatus* (*)(const OrtValue*, OrtTensorTypeAndShapeInfo**)
        private const int Idx_AllocatorFree = 76;          // (OrtAllocator*, void*)
        private const int Idx_GetAllocatorWithDefaultOptions = 78; // OrtStatus* (*)(OrtAllocator**)
        private const int Idx_ReleaseEnv = 92;
        private const int Idx_ReleaseStatus = 93;
        private const int Idx_ReleaseSession = 95;
        private const int Idx_ReleaseValue = 96;
        private const int Idx_ReleaseTensorTypeAndShapeInfo = 99;
        private const int Idx_ReleaseSessionOptions = 100;

        // ---------- ONNXTensorElementDataType ----------
        public const int TypeFloat = 1;
        public const int TypeInt64 = 7;

        // ---------- C 导出：整个库唯一的入口 ----------
        [DllImport("onnxruntime", CallingConvention = CallingConvention.Winapi,
                   EntryPoint = "OrtGetApiBase", ExactSpelling = true)]
        private static extern IntPtr OrtGetApiBase();

        /// <summary>当前进程实际加载的 dll 版本。加载失败时为 null。</summary>
        public static string RuntimeVersion { get; private set; }

        private static void EnsureReady()
        {
            if (ready) return;
            lock (sync)
            {
                if (ready) return;
                IntPtr apiBase = OrtGetApiBase();
                if (apiBase == IntPtr.Zero)
                    throw new InvalidOperationException("加载 onnxruntime.dll 失败：OrtGetApiBase 返回空 —— 检查程序目录里有没有 x86 的 onnxruntime.dll");

                // OrtApiBase { const OrtApi* (*GetApi)(uint32_t); const char* (*GetVersionString)(); }
                var getApi = (D_GetApi)Marshal.GetDelegateForFunctionPointer(Marshal.ReadIntPtr(apiBase, 0), typeof(D_GetApi));
                var getVer = (D_GetVersionString)Marshal.GetDelegateForFunctionPointer(Marshal.ReadIntPtr(apiBase, IntPtr.Size), typeof(D_GetVersionString));
                IntPtr s = getVer();
                RuntimeVersion = s == IntPtr.Zero ? "?" : Marshal.PtrToStringAnsi(s);

                IntPtr api = getApi(ApiVersion);
                if (api == IntPtr.Zero)
                    throw new InvalidOperationException("onnxruntime 太老，取不到 ORT_API_VERSION=" + ApiVersion + " 的函数表（当前 " + RuntimeVersion + "）");

                Bind<D_GetErrorCode>(api, Idx_GetErrorCode);
                Bind<D_GetErrorMessage>(api, Idx_GetErrorMessage);
                Bind<D_CreateEnv>(api, Idx_CreateEnv);
                Bind<D_CreateSessionOptions>(api, Idx_CreateSessionOptions);
                Bind<D_SetSessionGraphOptimizationLevel>(api, Idx_SetSessionGraphOptimizationLevel);
                Bind<D_SetIntraOpNumThreads>(api, Idx_SetIntraOpNumThreads);
                Bind<D_CreateSession>(api, Idx_CreateSession);
                Bind<D_Run>(api, Idx_Run);
                Bind<D_CreateTensorAsOrtValue>(api, Idx_CreateTensorAsOrtValue);
                Bind<D_GetTensorMutableData>(api, Idx_GetTensorMutableData);
                Bind<D_GetTensorTypeAndShape>(api, Idx_GetTensorTypeAndShape);
                Bind<D_GetDimensionsCount>(api, Idx_GetDimensionsCount);
                Bind<D_GetDimensions>(api, Idx_GetDimensions);
                Bind<D_GetTensorShapeElementCount>(api, Idx_GetTensorShapeElementCount);
                Bind<D_GetAllocatorWithDefaultOptions>(api, Idx_GetAllocatorWithDefaultOptions);
                Bind<D_AllocatorFree>(api, Idx_AllocatorFree);
                Bind<D_SessionGetInputCount>(api, Idx_SessionGetInputCount);
                Bind<D_SessionGetOutputCount>(api, Idx_SessionGetOutputCount);
                Bind<D_SessionGetInputName>(api, Idx_SessionGetInputName);
                Bind<D_SessionGetOutputName>(api, Idx_SessionGetOutputName);
                // 释放类签名完全一致：(void* p) -> void，绑一个就够了。
                foreach (var i in new[] { Idx_ReleaseEnv, Idx_ReleaseStatus, Idx_ReleaseSession, Idx_ReleaseValue,
                                          Idx_ReleaseTensorTypeAndShapeInfo, Idx_ReleaseSessionOptions })
                    Bind<D_Release>(api, i);

                ready = true;
            }
        }

        private static readonly object sync = new object();
        private static bool ready;
        private static readonly Dictionary<int, Delegate> fns = new Dictionary<int, Delegate>(32);

        // 这些 [UnmanagedFunctionPointer(Winapi)] 是普通函数指针 —— 结构体里每个
        // 指针宽度 = sizeof(void*)，所以下标 × IntPtr.Size 就是到达它的字节偏移。
        private static void Bind<T>(IntPtr table, int index) where T : Delegate
        {
            IntPtr p = Marshal.ReadIntPtr(table, index * IntPtr.Size);
            if (p == IntPtr.Zero) throw new InvalidOperationException("onnxruntime 函数表第 " + index + " 项是空的（版本不匹配？）");
            fns[index] = Marshal.GetDelegateForFunctionPointer(p, typeof(T));
        }

        public static void Check(IntPtr status)
        {
            if (status == IntPtr.Zero) return;
            int code = Fn<D_GetErrorCode>(Idx_GetErrorCode)(status);
            IntPtr p = Fn<D_GetErrorMessage>(Idx_GetErrorMessage)(status);
            string msg = p == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(p);
            Fn<D_Release>(Idx_ReleaseStatus)(status);
            throw new OrtException(code, "onnxruntime: " + msg);
        }

        // ---------- 高层包装 ----------
        private static IntPtr Env
        {
            get
            {
                EnsureReady();
                if (env == IntPtr.Zero)
                {
                    IntPtr e;
                    // ORT_LOGGING_LEVEL_ERROR = 3
                    Check(Fn<D_CreateEnv>(Idx_CreateEnv)(3, "EvteNexReader", out e));
                    env = e;
                }
                return env;
            }
        }

        private static IntPtr allocator;
        private static IntPtr Allocator
        {
            get
            {
                EnsureReady();
                if (allocator == IntPtr.Zero)
                {
                    IntPtr a;
                    Check(Fn<D_GetAllocatorWithDefaultOptions>(Idx_GetAllocatorWithDefaultOptions)(out a));
                    allocator = a;
                }
                return allocator;
            }
        }

        private static IntPtr env;

        /// <summary>加载模型并返回 OrtSession*。</summary>
        public static IntPtr LoadModel(string modelPath, int threads)
        {
            IntPtr opts;
            Check(Fn<D_CreateSessionOptions>(Idx_CreateSessionOptions)(out opts));
            try
            {
                // ORT_ENABLE_EXTENDED
                Check(Fn<D_SetSessionGraphOptimizationLevel>(Idx_SetSessionGraphOptimizationLevel)(opts, 2));
                if (threads > 0) Check(Fn<D_SetIntraOpNumThreads>(Idx_SetIntraOpNumThreads)(opts, threads));
                IntPtr s;
                Check(Fn<D_CreateSession>(Idx_CreateSession)(Env, modelPath, opts, out s));
                return s;
            }
            finally
            {
                Fn<D_Release>(Idx_ReleaseSessionOptions)(opts);
            }
        }

        public static string[] GetNames(IntPtr session, bool input)
        {
            UIntPtr n;
            if (input) Check(Fn<D_SessionGetInputCount>(Idx_SessionGetInputCount)(session, out n));
            else Check(Fn<D_SessionGetOutputCount>(Idx_SessionGetOutputCount)(session, out n));
            int count = (int)n.ToUInt64();
            var arr = new string[count];
            for (int i = 0; i < count; i++)
            {
                IntPtr s;
                if (input) Check(Fn<D_SessionGetInputName>(Idx_SessionGetInputName)(session, (UIntPtr)i, Allocator, out s));
                else Check(Fn<D_SessionGetOutputName>(Idx_SessionGetOutputName)(session, (UIntPtr)i, Allocator, out s));
                arr[i] = s == IntPtr.Zero ? "" : Marshal.PtrToStringAnsi(s);
                if (s != IntPtr.Zero) Fn<D_AllocatorFree>(Idx_AllocatorFree)(Allocator, s);
            }
            return arr;
        }

        public static IntPtr CreateInt64Tensor(long[] data, long[] shape)
        {
            IntPtr v;
            Check(Fn<D_CreateTensorAsOrtValue>(Idx_CreateTensorAsOrtValue)(Allocator, shape, (UIntPtr)shape.Length, TypeInt64, out v));
            if (data != null && data.Length > 0)
            {
                Check(Fn<D_GetTensorMutableData>(Idx_GetTensorMutableData)(v, out IntPtr p));
                Marshal.Copy(data, 0, p, data.Length);
            }
            return v;
        }

        public static IntPtr CreateFloatTensor(float[] data, long[] shape)
        {
            IntPtr v;
            Check(Fn<D_CreateTensorAsOrtValue>(Idx_CreateTensorAsOrtValue)(Allocator, shape, (UIntPtr)shape.Length, TypeFloat, out v));
            if (data != null && data.Length > 0)
            {
                Check(Fn<D_GetTensorMutableData>(Idx_GetTensorMutableData)(v, out IntPtr p));
                Marshal.Copy(data, 0, p, data.Length);
            }
            return v;
        }

        public static void Run(IntPtr session, string[] inputNames, IntPtr[] inputValues, string[] outputNames, IntPtr[] outputValues)
        {
            var inPtrs = ToAnsiPointers(inputNames);
            var outPtrs = ToAnsiPointers(outputNames);
            try
            {
                Check(Fn<D_Run>(Idx_Run)(session, IntPtr.Zero,
                    inPtrs, inputValues, (UIntPtr)inputNames.Length,
                    outPtrs, (UIntPtr)outputNames.Length, outputValues));
            }
            finally
            {
                foreach (var p in inPtrs) if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
                foreach (var p in outPtrs) if (p != IntPtr.Zero) Marshal.FreeHGlobal(p);
            }
        }

        private static IntPtr[] ToAnsiPointers(string[] names)
        {
            var a = new IntPtr[names.Length];
            for (int i = 0; i < names.Length; i++) a[i] = Marshal.StringToHGlobalAnsi(names[i]);
            return a;
        }

        public static long[] GetShape(IntPtr value)
        {
            Check(Fn<D_GetTensorTypeAndShape>(Idx_GetTensorTypeAndShape)(value, out IntPtr info));
            try
            {
                Check(Fn<D_GetDimensionsCount>(Idx_GetDimensionsCount)(info, out UIntPtr n));
                int count = (int)n.ToUInt64();
                var dims = new long[count];
                Check(Fn<D_GetDimensions>(Idx_GetDimensions)(info, dims, (UIntPtr)count));
                return dims;
            }
            finally
            {
                Fn<D_Release>(Idx_ReleaseTensorTypeAndShapeInfo)(info);
            }
        }

        public static float[] ReadFloats(IntPtr value, long start, int count)
        {
            Check(Fn<D_GetTensorMutableData>(Idx_GetTensorMutableData)(value, out IntPtr p));
            var dst = new float[count];
            Marshal.Copy(new IntPtr(p.ToInt64() + start * 4), dst, 0, count);
            return dst;
        }

        public static void ReleaseValue(IntPtr value) { if (value != IntPtr.Zero) Fn<D_Release>(Idx_ReleaseValue)(value); }
        public static void ReleaseSession(IntPtr session) { if (session != IntPtr.Zero) Fn<D_Release>(Idx_ReleaseSession)(session); }

        // ---------- 委托（函数指针宽度，见 Bind 里的说明）----------
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_GetApi(uint version);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_GetVersionString();
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate int D_GetErrorCode(IntPtr status);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_GetErrorMessage(IntPtr status);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_CreateEnv(int level, [MarshalAs(UnmanagedType.LPStr)] string logId, out IntPtr env);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_CreateSessionOptions(out IntPtr options);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_SetSessionGraphOptimizationLevel(IntPtr options, int level);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_SetIntraOpNumThreads(IntPtr options, int threads);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_CreateSession(IntPtr env, [MarshalAs(UnmanagedType.LPTStr)] string modelPath, IntPtr options, out IntPtr session);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_Run(IntPtr session, IntPtr runOptions, IntPtr[] inputNames, IntPtr[] inputs, UIntPtr inputCount, IntPtr[] outputNames, UIntPtr outputCount, IntPtr[] outputs);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_SessionGetInputCount(IntPtr session, out UIntPtr count);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_SessionGetOutputCount(IntPtr session, out UIntPtr count);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_SessionGetInputName(IntPtr session, UIntPtr index, IntPtr allocator, out IntPtr name);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_SessionGetOutputName(IntPtr session, UIntPtr index, IntPtr allocator, out IntPtr name);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_CreateTensorAsOrtValue(IntPtr allocator, long[] shape, UIntPtr shapeLen, int elemType, out IntPtr value);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_GetTensorMutableData(IntPtr value, out IntPtr data);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_GetTensorTypeAndShape(IntPtr value, out IntPtr info);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_GetDimensionsCount(IntPtr info, out UIntPtr count);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_GetDimensions(IntPtr info, [Out] long[] dims, UIntPtr count);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_GetTensorShapeElementCount(IntPtr info, out UIntPtr count);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate IntPtr D_GetAllocatorWithDefaultOptions(out IntPtr allocator);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate void D_AllocatorFree(IntPtr allocator, IntPtr p);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)] private delegate void D_Release(IntPtr p);

        private static T Fn<T>(int index) where T : Delegate { EnsureReady(); return (T)fns[index]; }
    }
}
