using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// アセンブリに関する一般情報（バージョン情報ダイアログが読む）
[assembly: AssemblyTitle("あざ～HAみゅ～と")]
[assembly: AssemblyProduct("あざ～HAみゅ～と")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("OtherHaMute.Tests")]
