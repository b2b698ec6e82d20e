using System;
using System.Reflection;
using System.Resources;
using System.Windows;

// 有关程序集的一般信息由以下
// 控制。更改这些特性值可修改
// 与程序集关联的信息。
[assembly: AssemblyTitle(@"Uri strings are absolute Uris.")]
[assembly: AssemblyDescription(@"")]
[assembly: AssemblyConfiguration(@"")]
[assembly: AssemblyCompany(@"")]
[assembly: AssemblyCulture(@"")]
[assembly: AssemblyFileVersion(@"1.0.0.0")]
[assembly: AssemblyInformationalVersion(@"1.0.0.0")]
[assembly: AssemblyProduct(@"SC_ShortcutKeyModuleModule")]
[assembly: AssemblyTrademarkAttribute(@"")]
[assembly: AssemblyVersion(@"1.0.0.0")]


[assembly: ThemeInfo(
    ResourceDictionaryLocation.None, //主题特定资源词典所处位置
    //（未在页面中找到资源时使用，
    //或应用程序资源中找到资源时使用）
    ResourceDictionaryLocation.SourceAssembly //常规资源词典所处位置 
    //（未在页面中，
    //或任何主题特定资源词典中找到资源时使用）
    )]
