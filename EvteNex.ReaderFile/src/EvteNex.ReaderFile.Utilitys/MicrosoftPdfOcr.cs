/*
 * Runs Windows' built-in OCR through reflection alone, so the project needs no Windows SDK
 * reference, and also holds the built-in PP-OCR profile data. A one-time probe under a lock
 * resolves the WinRT types and picks an installed recognizer language, then caches the outcome in
 * static fields that IsAvailable, Describe and CreateEngine all read. Callers create an engine,
 * pass it to RecognizePage for each page image, and finally hand it to DisposeEngine.
 * RecognizePage encodes the image as PNG into an in-memory WinRT stream, decodes it to a
 * SoftwareBitmap, waits synchronously on recognition and joins the lines. The PP-OCR profiles hold
 * each version's model file names, remote path candidates, mirror roots and detection
 * preprocessing values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ComTypes = System.Runtime.InteropServices.ComTypes;
using EvteNex.Common;

namespace EvteNex.ReaderFile.Utilitys
{
	/// <summary>把一张页图交给 Windows 自带的 OCR 引擎（Windows.Media.Ocr）做识别。</summary>
	internal static class MicrosoftPdfOcr
	{
		#region 通过反射调用 WinRT API
		//
		// 不引用任何 Windows SDK 工程：先用 Type.GetType 取 Windows.Media.Ocr.OcrEngine 等 WinRT 类型，
		// 再用反射调用需要的很少一部分成员。取不到这些类型（或调用报错）统一归为"微软本地 OCR 不可用"。
		//
		private static readonly object gate = new object();

		//
		// 用反射找到 AsTask(IAsyncOperation<T>) 这个扩展方法：按方法名和参数类型名匹配。
		private static readonly MethodInfo AsTaskMethod = typeof(WindowsRuntimeSystemExtensions).GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "AsTask" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.Name == "IAsyncOperation`1");


		#endregion


		#region 可用性探测（只做一次，结果称静态缓存）
		/// <summary>
		/// probed is set at the start of the first probe, so every later call reuses what that run
		/// stored, success or failure; available turns true only at the very end of a successful
		/// probe.
		/// </summary>
		private static bool probed;
		private static bool available;
		private static string unavailableWhy;
		/// <summary>
		/// The tag picked by ChooseLanguage, shared by Describe and CreateEngine; chineseLanguage
		/// records whether that tag starts with "zh".
		/// </summary>
		private static string languageTag;
		private static bool chineseLanguage;

		/// <summary>
		/// Resolved once by EnsureProbed; available can only be true when all seven are non-null,
		/// so the reflection calls elsewhere do not check them again.
		/// </summary>
		private static Type ocrEngineType;
		private static Type languageType;
		private static Type softwareBitmapType;
		private static Type bitmapDecoderType;
		private static Type ocrResultType;
		private static Type streamType;
		private static Type writerType;

		/// <summary>微软本地 OCR 当前能不能用。不可用时 why 说明原因。</summary>
		public static bool IsAvailable(out string why)
		{
			// unavailableWhy is assigned only on failure paths, so it stays null when the probe
			// succeeded.
			EnsureProbed();
			why = unavailableWhy;
			return available;
		}

		/// <summary>
		/// 给设置页看的状态说明。
		/// </summary>
		public static string Describe()
		{
			EnsureProbed();
			if(!available) return "微软本地 OCR：不可用（" + (unavailableWhy ?? "原因不明") + "）";
			if(chineseLanguage) return "微软本地 OCR：可用（" + languageTag + "，中英文）";
			return "微软本地 OCR：可用（仅 " + languageTag + "，中文页识别可能较差）";
		}

		/// <summary>创建一个识别引擎；调用方用完要 DisposeEngine。</summary>
		public static object CreateEngine(out string tag, out string why)
		{
			// tag and why are filled before the availability check, so a caller gets the reason
			// even when null is returned.
			EnsureProbed();
			tag = languageTag;
			why = unavailableWhy;
			if(!available) return null;
			object language = null;
			try
			{
				// The Language object is released in finally on every path, whether or not an
				// engine was made.
				language = Activator.CreateInstance(languageType, languageTag);
				MethodInfo tryCreate = ocrEngineType.GetMethod("TryCreateFromLanguage");
				object engine = tryCreate.Invoke(null, new object[] { language });
				// TryCreateFromLanguage signals a refused language by returning null, not by
				// throwing, so null is tested twice.
				if(engine == null)
				{
					//语言参数不被接受时退回"用户配置的语言"
					MethodInfo fromProfile = ocrEngineType.GetMethod("TryCreateFromUserProfileLanguages");
					engine = fromProfile.Invoke(null, null);
				}
				if(engine == null)
				{
					why = "Windows 无法为当前语言创建 OCR 引擎（语言包可能不完整）";
					return null;
				}
				return engine;
			}
			catch(Exception e)
			{
				// Unwrap turns the reflection wrapper into the underlying WinRT error, so the
				// message is readable.
				why = "创建微软 OCR 引擎失败：" + Unwrap(e).Message;
				return null;
			}
			finally
			{
				ReleaseCom(language);
			}
		}

		/// <summary>
		/// Closes the WinRT object first, then releases its RCW; the engine must not be used after
		/// this.
		/// </summary>
		public static void DisposeEngine(object engine)
		{
			DisposeWinRt(engine);
			ReleaseCom(engine);
		}
		#endregion


		#region 识别一页
		/// <summary>
		/// 识别一张页图，返回全部文字（识别失败时返回空字符串，不抛异常）。
		/// </summary>
		/// <param name="engine">CreateEngine 返回的引擎。</param>
		public static string RecognizePage(Image image, object engine)
		{
			// A null image or engine returns the same empty string as any recognition failure.
			if(image == null || engine == null) return string.Empty;
			object stream = null;
			object writer = null;
			object bitmap = null;
			object decoder = null;
			object result = null;
			object lines = null;
			try
			{
				//把页图存成 PNG 写进内存流，再解码出 OCR 要的 SoftwareBitmap
				byte[] png;
				// BitmapDecoder reads only from a WinRT stream, so the GDI+ image is first encoded
				// to PNG bytes.
				using(MemoryStream ms = new MemoryStream())
				{
					image.Save(ms, ImageFormat.Png);
					png = ms.ToArray();
				}
				stream = Activator.CreateInstance(streamType);
				writer = Activator.CreateInstance(writerType, stream);
				writerType.GetMethod("WriteBytes").Invoke(writer, new object[] { png });
				// The type passed to Await must be the operation's result type (uint for
				// StoreAsync, bool for FlushAsync), or closing AsTask fails.
				Await(writerType.GetMethod("StoreAsync").Invoke(writer, null), typeof(uint));
				Await(writerType.GetMethod("FlushAsync").Invoke(writer, null), typeof(bool));
				// After writing, the stream position sits at the end; rewinding to 0 (a ulong, as
				// Seek takes) lets the decoder read from the start.
				streamType.GetMethod("Seek").Invoke(stream, new object[] { 0UL });

				// Picks the one-parameter CreateAsync(stream) overload; First throws if none
				// exists, which the outer catch turns into an empty result.
				MethodInfo createDecoder = bitmapDecoderType.GetMethods().First(m => m.Name == "CreateAsync" && m.GetParameters().Length == 1);
				decoder = Await(createDecoder.Invoke(null, new object[] { stream }), bitmapDecoderType);

				MethodInfo getBitmap = bitmapDecoderType.GetMethods().First(m => m.Name == "GetSoftwareBitmapAsync" && m.GetParameters().Length == 0);
				bitmap = Await(getBitmap.Invoke(decoder, null), softwareBitmapType);

				// Every WinRT step blocks through Await, so the whole method runs synchronously on
				// the calling thread.
				MethodInfo recognize = ocrEngineType.GetMethods().First(m => m.Name == "RecognizeAsync" && m.GetParameters().Length == 1);
				result = Await(recognize.Invoke(engine, new object[] { bitmap }), ocrResultType);

				//分行读出来：行与行之间放换行
				StringBuilder sb = new StringBuilder();
				// Failure while reading Lines is swallowed so the code still falls back to the
				// whole Text property below.
				try
				{
					lines = ocrResultType.GetProperty("Lines").GetValue(result, null);
					if(lines != null)
					{
						// dynamic reads Text on each line without a compile-time type; every line
						// is released in finally, including skipped ones.
						foreach(dynamic line in (System.Collections.IEnumerable)lines)
						{
							try
							{
								string lineText = Convert.ToString(line.Text);
								if(string.IsNullOrEmpty(lineText)) continue;
								// Example: lines "A", "" and "B" give "A\r\nB"; empty lines are
								// skipped and no separator goes before the first line.
								if(sb.Length > 0) sb.Append("\r\n");
								sb.Append(lineText);
							}
							finally
							{
								ReleaseCom(line);
							}
						}
					}
				}
				catch
				{
				}
				if(sb.Length > 0) return sb.ToString();
				//没有逐行文字时用整段文字
				object whole = ocrResultType.GetProperty("Text").GetValue(result, null);
				// Convert.ToString of a null object yields an empty string.
				return Convert.ToString(whole) ?? string.Empty;
			}
			catch(Exception e)
			{
				// The error is logged, not rethrown, keeping the no-exception promise.
				TraceLog.Write("微软本地 OCR 识别失败：" + Unwrap(e).Message);
				return string.Empty;
			}
			finally
			{
				// WinRT objects are closed before their RCWs are released; the engine is left
				// alone because the caller owns it.
				DisposeWinRt(writer);
				DisposeWinRt(stream);
				DisposeWinRt(bitmap);
				ReleaseCom(writer);
				ReleaseCom(stream);
				ReleaseCom(lines);
				ReleaseCom(result);
				ReleaseCom(decoder);
			}
		}
		#endregion


		#region 私有辅助
		/// <summary>
		/// The lock makes concurrent first callers wait for one probe; afterwards they see probed
		/// and return at once.
		/// </summary>
		private static void EnsureProbed()
		{
			lock(gate)
			{
				if(probed) return;
				probed = true;
				try
				{
					ocrEngineType = WinRtType("Windows.Media.Ocr.OcrEngine");
					languageType = WinRtType("Windows.Globalization.Language");
					softwareBitmapType = WinRtType("Windows.Graphics.Imaging.SoftwareBitmap");
					bitmapDecoderType = WinRtType("Windows.Graphics.Imaging.BitmapDecoder");
					ocrResultType = WinRtType("Windows.Media.Ocr.OcrResult");
					streamType = WinRtType("Windows.Storage.Streams.InMemoryRandomAccessStream");
					writerType = WinRtType("Windows.Storage.Streams.DataWriter");
					if(ocrEngineType == null || languageType == null || softwareBitmapType == null || bitmapDecoderType == null
						|| ocrResultType == null || streamType == null || writerType == null)
					{
						unavailableWhy = "当前系统没有 Windows.Media.Ocr（需要 Windows 10/11）";
						return;
					}
					// Static property listing installed recognizer languages; each item is
					// released as soon as its tag is read.
					object list = ocrEngineType.GetProperty("AvailableRecognizerLanguages").GetValue(null, null);
					List<string> tags = new List<string>();
					if(list != null)
					{
						foreach(dynamic item in (System.Collections.IEnumerable)list)
						{
							string tag = Convert.ToString(item.LanguageTag);
							if(!string.IsNullOrEmpty(tag)) tags.Add(tag);
							ReleaseCom(item);
						}
						ReleaseCom(list);
					}
					if(tags.Count == 0)
					{
						unavailableWhy = "没有安装 OCR 语言包（设置 → 时间和语言 → 语言 → 中文(简体) → 选项 → 可选功能 → 光学字符识别）";
						return;
					}
					languageTag = ChooseLanguage(tags, out chineseLanguage);
					// A trial engine is created and closed right away to confirm the chosen tag
					// really works.
					object lang = Activator.CreateInstance(languageType, languageTag);
					MethodInfo tryCreate = ocrEngineType.GetMethod("TryCreateFromLanguage");
					object probe = tryCreate.Invoke(null, new object[] { lang });
					if(probe == null)
					{
						ReleaseCom(lang);
						unavailableWhy = "Windows 无法创建 OCR 引擎（语言包可能不完整）";
						return;
					}
					DisposeWinRt(probe);
					ReleaseCom(probe);
					ReleaseCom(lang);
					available = true;
				}
				catch(Exception e)
				{
					unavailableWhy = "检测微软本地 OCR 失败：" + Unwrap(e).Message;
				}
			}
		}

		/// <summary>从可用语言里挑一个：优先中文，其次英文，最后任意一个。</summary>
		private static string ChooseLanguage(List<string> tags, out bool chinese)
		{
			// The outer loop is the preference order, so with tags {"en-US", "zh-Hans-CN"} the
			// result is "zh-Hans-CN" because "zh-Hans" is tried first. Matching is a
			// case-insensitive prefix test, so "en" also matches "en-GB". With no match, the first
			// tag is taken; the caller guarantees the list is non-empty.
			string[] preferred = new string[] { "zh-Hans", "zh-Hant", "zh-CN", "zh-TW", "en-US", "en" };
			foreach(string want in preferred)
			{
				foreach(string tag in tags)
				{
					if(tag.StartsWith(want, StringComparison.OrdinalIgnoreCase))
					{
						chinese = tag.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
						return tag;
					}
				}
			}
			chinese = false;
			return tags[0];
		}

		/// <summary>取一个 WinRT 类型；解析不到（非 Windows 10/11、或彻底没有 WinRT）时返回 null。</summary>
		private static Type WinRtType(string name)
		{
			try
			{
				// The WindowsRuntime content type makes the name resolve against Windows metadata;
				// GetType returns null when the type is absent, and the catch covers load errors.
				return Type.GetType(name + ", Windows, ContentType=WindowsRuntime");
			}
			catch
			{
				return null;
			}
		}

		/// <summary>等一个 WinRT 异步操作，返回它的结果对象（resultType 是结果对象的类型）。</summary>
		private static object Await(object operation, Type resultType)
		{
			// A null operation gives a null result.
			if(operation == null) return null;
			if(AsTaskMethod == null) throw new InvalidOperationException("找不到 System.Runtime.WindowsRuntime 的 AsTask(IAsyncOperation<T>)");
			// AsTask must be closed over the operation's result type; a mismatch makes Invoke
			// throw.
			MethodInfo generic = AsTaskMethod.MakeGenericMethod(resultType);
			Task task = (Task)generic.Invoke(null, new object[] { operation });
			// Wait blocks and rethrows faults as AggregateException, which Unwrap handles; Result
			// is read by reflection because the Task<T> type is known only at run time.
			task.Wait();
			return task.GetType().GetProperty("Result").GetValue(task, null);
		}

		private static void DisposeWinRt(object obj)
		{
			if(obj == null) return;
			try
			{
				// Objects that are not IDisposable are skipped, and errors are swallowed so
				// cleanup inside finally blocks cannot replace the method's result.
				IDisposable disposable = obj as IDisposable;
				if(disposable != null) disposable.Dispose();
			}
			catch
			{
			}
		}

		/// <summary>
		/// 立即释放 WinRT / COM 的 RCW，不等 GC。
		/// </summary>
		private static void ReleaseCom(object obj)
		{
			if(obj == null) return;
			try
			{
				// Drops the RCW reference count to zero at once; for a non-COM object the call
				// throws, which is swallowed, so passing one is harmless.
				Marshal.FinalReleaseComObject(obj);
			}
			catch
			{
			}
		}

		/// <summary>反射调用或任务抛出的异常把真实错误包在里面，这里取出来。</summary>
		private static Exception Unwrap(Exception e)
		{
			// Removes one layer only: an AggregateException gives its first inner exception and a
			// TargetInvocationException its inner one; anything else comes back unchanged.
			AggregateException agg = e as AggregateException;
			if(agg != null && agg.InnerExceptions.Count > 0) return agg.InnerExceptions[0];
			TargetInvocationException tie = e as TargetInvocationException;
			if(tie != null && tie.InnerException != null) return tie.InnerException;
			return e;
		}
		#endregion
	}
}


namespace EvteNex.ReaderFile.Utilitys
{

	#region 语言配置数据


	/// <summary>PP-OCR 本机离线识别的一档配置（版本、模型文件、检测参数等）。</summary>
	public sealed class PpOcrProfile
	{
		/// <summary>内部 Id（如 ppocrv5 / ppocrv6 / ppocrv6tiny）。</summary>
		public string Id;

		/// <summary>设置页显示的名称。</summary>
		public string DisplayName;
		/// <summary>结果区里的短名（如 PP-OCRv5）。</summary>
		public string ShortName;

		/// <summary>附加在名称后面的简短提示（如"，更准"）。</summary>
		public string RowHint;
		/// <summary>各版本模型放在程序目录里的子文件夹名。</summary>
		public string FolderName;
		/// <summary>各版本模型文件名（检测 / 识别 / 字典）。</summary>
		public string DetFile;
		/// <summary>
		/// With DetFile these make the det, rec, dict order of ModelFiles, the same order as
		/// RemoteFiles in the built-in profiles.
		/// </summary>
		public string RecFile;
		public string DictFile;
		/// <summary>与模型文件一一对应的远程相对路径候选。</summary>
		public string[][] RemoteFiles;
		/// <summary>模型文件所在的镜像根目录。</summary>
		public string[] Mirrors;
		/// <summary>平铺存放模型文件的镜像根目录。</summary>
		public string[] FlatMirrors;
		/// <summary>检测分支长边限制。</summary>
		public int DetLimitSide;
		/// <summary>检测前处理使用的均值与方差。</summary>
		public float[] DetMean;
		/// <summary>
		/// Three values each, one per colour channel; V5 uses different values from the V6
		/// profiles.
		/// </summary>
		public float[] DetStd;
		/// <summary>模型体积（MB）。</summary>
		public int DownloadMb;
		/// <summary>本机识别结果缓存文件名后缀（不同版本分开存，互不覆盖）。</summary>
		public string CacheSuffix;
		/// <summary>
		/// Builds a new array on each call, so changing it does not touch the profile's fields.
		/// </summary>
		public string[] ModelFiles { get { return new string[] { DetFile, RecFile, DictFile }; } }
	}

	/// <summary>PP-OCR 各档的内置配置。</summary>
	public static class PpOcrProfiles
	{
		/// <summary>PP-OCRv5（中文模型，21MB）。</summary>
		public static readonly PpOcrProfile V5 = new PpOcrProfile {
			Id = "ppocrv5",
			DisplayName = "PP-OCRv5（中文）",
			ShortName = "PP-OCRv5",
			RowHint = "",
			FolderName = "ppocrv5",
			DetFile = "ch_PP-OCRv5_det_mobile.onnx", RecFile = "ch_PP-OCRv5_rec_mobile.onnx", DictFile = "ppocrv5_dict.txt",
			RemoteFiles = new string[][]
			{
				new[] { "onnx/PP-OCRv5/det/ch_PP-OCRv5_det_mobile.onnx", "ch_PP-OCRv5_det_mobile.onnx" },
				new[] { "onnx/PP-OCRv5/rec/ch_PP-OCRv5_rec_mobile.onnx", "ch_PP-OCRv5_rec_mobile.onnx" },
				new[] { "paddle/PP-OCRv5/rec/ch_PP-OCRv5_rec_mobile/ppocrv5_dict.txt", "ppocrv5_dict.txt" }
			},
			Mirrors = new[] { "https://www.modelscope.cn/models/RapidAI/RapidOCR/resolve/master/" },
			FlatMirrors = new[] { "https://models.example/app/models/ocr/ppocrv5/" },
			DetLimitSide = 960,
			DetMean = new float[] { 0.485f, 0.456f, 0.406f }, DetStd = new float[] { 0.229f, 0.224f, 0.225f },
			DownloadMb = 21,
			CacheSuffix = ".ocr.ppocr.txt"
		};

		/// <summary>PP-OCRv6（更准，31MB）。</summary>
		public static readonly PpOcrProfile V6 = new PpOcrProfile {
			Id = "ppocrv6",
			DisplayName = "PP-OCRv6（中文）",
			ShortName = "PP-OCRv6",
			RowHint = "，更准",
			FolderName = "ppocrv6",
			DetFile = "PP-OCRv6_det_small.onnx", RecFile = "PP-OCRv6_rec_small.onnx", DictFile = "ppocrv6_dict.txt",
			RemoteFiles = new string[][]
			{
				new[] { "onnx/PP-OCRv6/det/PP-OCRv6_det_small.onnx", "PP-OCRv6_det_small.onnx" },
				new[] { "onnx/PP-OCRv6/rec/PP-OCRv6_rec_small.onnx", "PP-OCRv6_rec_small.onnx" },
				new[] { "paddle/PP-OCRv6/rec/PP-OCRv6_rec_small/ppocrv6_dict.txt", "ppocrv6_dict.txt" }
			},
			Mirrors = new[] { "https://www.modelscope.cn/models/RapidAI/RapidOCR/resolve/master/" },
			FlatMirrors = new[] { "https://models.example/app/models/ocr/ppocrv6/" },
			DetLimitSide = 960,
			DetMean = new float[] { 0.5f, 0.5f, 0.5f }, DetStd = new float[] { 0.5f, 0.5f, 0.5f },
			DownloadMb = 31,
			CacheSuffix = ".ocr.ppocr6.txt"
		};

		/// <summary>PP-OCRv6 轻量（最快最省，6MB）。</summary>
		public static readonly PpOcrProfile V6Tiny = new PpOcrProfile {
			Id = "ppocrv6tiny",
			DisplayName = "PP-OCRv6 轻量（中文）",
			ShortName = "PP-OCRv6 轻量",
			RowHint = "，最快最省",
			FolderName = "ppocrv6tiny",
			DetFile = "PP-OCRv6_det_tiny.onnx", RecFile = "PP-OCRv6_rec_tiny.onnx", DictFile = "ppocrv6_tiny_dict.txt",
			RemoteFiles = new string[][]
			{
				new[] { "onnx/PP-OCRv6/det/PP-OCRv6_det_tiny.onnx", "PP-OCRv6_det_tiny.onnx" },
				new[] { "onnx/PP-OCRv6/rec/PP-OCRv6_rec_tiny.onnx", "PP-OCRv6_rec_tiny.onnx" },
				new[] { "paddle/PP-OCRv6/rec/PP-OCRv6_rec_tiny/ppocrv6_tiny_dict.txt", "ppocrv6_tiny_dict.txt" }
			},
			Mirrors = new[] { "https://www.modelscope.cn/models/RapidAI/RapidOCR/resolve/master/" },
			FlatMirrors = new[] { "https://models.example/app/models/ocr/ppocrv6/" },
			DetLimitSide = 960,
			DetMean = new float[] { 0.5f, 0.5f, 0.5f }, DetStd = new float[] { 0.5f, 0.5f, 0.5f },
			DownloadMb = 6,
			CacheSuffix = ".ocr.ppocr6tiny.txt"
		};
	}
	#endregion
}
