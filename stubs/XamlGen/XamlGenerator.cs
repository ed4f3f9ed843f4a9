// Part of the plain stand-in of the Windows Runtime: the XAML build step that writes each x:Class's generated part.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace XamlGen
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string CompatibilityNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";

        private static readonly string[] DefaultNamespaces =
        {
            "Windows.UI.Xaml.Controls",
            "Windows.UI.Xaml",
            "Windows.UI.Xaml.Media",
            "Windows.UI.Xaml.Data",
            "Windows.UI.Xaml.Controls.Primitives",
            "Windows.UI.Xaml.Shapes",
            "Windows.UI.Xaml.Documents",
            "Windows.UI.Xaml.Media.Animation",
        };

        private static readonly HashSet<string> TemplateTags = new HashSet<string> { "DataTemplate", "ControlTemplate", "ItemsPanelTemplate" };

        private static readonly DiagnosticDescriptor UnknownType = new DiagnosticDescriptor(
            "XAMLGEN001", "Unknown XAML type", "{0}: the XAML type '{1}' is not known; the field '{2}' is typed object",
            "XamlGen", DiagnosticSeverity.Warning, true);

        private static readonly DiagnosticDescriptor BadXaml = new DiagnosticDescriptor(
            "XAMLGEN002", "XAML not read", "{0}: {1}", "XamlGen", DiagnosticSeverity.Warning, true);

        private static readonly DiagnosticDescriptor DuplicateName = new DiagnosticDescriptor(
            "XAMLGEN003", "Name skipped", "{0}: the name '{1}' {2}; no field is written for it", "XamlGen", DiagnosticSeverity.Warning, true);

        private sealed class Named
        {
            public string Name;
            public string Tag;
            public string ClrNamespace; // null: the default namespaces
        }

        private sealed class XamlFile
        {
            public string Path;
            public string RelativePath;
            public string ClassName;
            public string RootTag;
            public string RootClrNamespace;
            public List<Named> Names = new List<Named>();
            public string Error;
        }

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var projectDir = context.AnalyzerConfigOptionsProvider.Select((o, _) =>
            {
                o.GlobalOptions.TryGetValue("build_property.projectdir", out var dir);
                return dir ?? "";
            });

            var files = context.AdditionalTextsProvider
                .Where(t => t.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Combine(projectDir)
                .Select((pair, ct) => Read(pair.Left.Path, pair.Left.GetText(ct)?.ToString() ?? "", pair.Right))
                .Where(f => f != null);

            context.RegisterSourceOutput(files.Combine(context.CompilationProvider), (spc, pair) => Emit(spc, pair.Left, pair.Right));

            var classes = files.Where(f => f.ClassName != null).Select((f, _) => f.ClassName).Collect();
            context.RegisterSourceOutput(classes.Combine(context.CompilationProvider), (spc, pair) => EmitTypeInfo(spc, pair.Left, pair.Right));
        }

        private static XamlFile Read(string path, string text, string projectDir)
        {
            var file = new XamlFile { Path = path, RelativePath = Relative(path, projectDir) };
            XDocument doc;
            try
            {
                doc = XDocument.Parse(text);
            }
            catch (Exception e)
            {
                file.Error = e.Message;
                return file;
            }
            var root = doc.Root;
            file.ClassName = (string)root.Attribute(XName.Get("Class", XamlNs));
            if (file.ClassName == null)
            {
                return null;
            }
            file.RootTag = root.Name.LocalName;
            file.RootClrNamespace = ClrNamespace(root.Name.NamespaceName);
            var ignorable = IgnorableNamespaces(root);
            Collect(root, file, ignorable);
            return file;
        }

        private static string Relative(string path, string projectDir)
        {
            var full = path.Replace('\\', '/');
            var dir = (projectDir ?? "").Replace('\\', '/');
            if (dir.Length > 0 && !dir.EndsWith("/"))
            {
                dir += "/";
            }
            if (dir.Length > 0 && full.StartsWith(dir, StringComparison.OrdinalIgnoreCase))
            {
                return full.Substring(dir.Length);
            }
            return System.IO.Path.GetFileName(full);
        }

        private static HashSet<string> IgnorableNamespaces(XElement root)
        {
            var set = new HashSet<string>();
            var ignorable = (string)root.Attribute(XName.Get("Ignorable", CompatibilityNs));
            if (ignorable == null)
            {
                return set;
            }
            foreach (var prefix in ignorable.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var ns = root.GetNamespaceOfPrefix(prefix);
                if (ns != null)
                {
                    set.Add(ns.NamespaceName);
                }
            }
            return set;
        }

        // null for the presentation namespace; the CLR namespace for using:/clr-namespace:; "" for others.
        private static string ClrNamespace(string xmlns)
        {
            if (xmlns == PresentationNs || xmlns == "")
            {
                return null;
            }
            if (xmlns.StartsWith("using:"))
            {
                return xmlns.Substring(6);
            }
            if (xmlns.StartsWith("clr-namespace:"))
            {
                var ns = xmlns.Substring(14);
                var semi = ns.IndexOf(';');
                return semi < 0 ? ns : ns.Substring(0, semi);
            }
            return "";
        }

        private static void Collect(XElement element, XamlFile file, HashSet<string> ignorable)
        {
            var ns = element.Name.NamespaceName;
            if (ignorable.Contains(ns) || ns == XamlNs || ns == CompatibilityNs)
            {
                return;
            }
            var isPropertyElement = element.Name.LocalName.Contains(".");
            if (!isPropertyElement)
            {
                if (TemplateTags.Contains(element.Name.LocalName) && ClrNamespace(ns) == null)
                {
                    // A template is itself named (it may be a resource); what is inside belongs to each instance.
                    AddName(element, file);
                    return;
                }
                AddName(element, file);
            }
            foreach (var child in element.Elements())
            {
                Collect(child, file, ignorable);
            }
        }

        private static void AddName(XElement element, XamlFile file)
        {
            var name = (string)element.Attribute(XName.Get("Name", XamlNs)) ?? (string)element.Attribute("Name");
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            file.Names.Add(new Named { Name = name, Tag = element.Name.LocalName, ClrNamespace = ClrNamespace(element.Name.NamespaceName) });
        }

        private static INamedTypeSymbol Resolve(Compilation compilation, string tag, string clrNamespace)
        {
            if (clrNamespace == "")
            {
                return null;
            }
            if (clrNamespace != null)
            {
                return compilation.GetTypeByMetadataName(clrNamespace + "." + tag);
            }
            foreach (var ns in DefaultNamespaces)
            {
                var type = compilation.GetTypeByMetadataName(ns + "." + tag);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        private static string Global(ITypeSymbol type)
        {
            return type.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
        }

        private static void Emit(SourceProductionContext spc, XamlFile file, Compilation compilation)
        {
            if (file.Error != null)
            {
                spc.ReportDiagnostic(Diagnostic.Create(BadXaml, Location.None, file.Path, file.Error));
                return;
            }
            var className = file.ClassName;
            var dot = className.LastIndexOf('.');
            var ns = dot < 0 ? null : className.Substring(0, dot);
            var shortName = className.Substring(dot + 1);
            var own = compilation.GetTypeByMetadataName(className);

            var baseType = Resolve(compilation, file.RootTag, file.RootClrNamespace);
            if (baseType == null)
            {
                spc.ReportDiagnostic(Diagnostic.Create(UnknownType, Location.None, file.Path, file.RootTag, "(base class)"));
            }

            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated/> by the XAML build step of the Windows Runtime stand-in (stubs/XamlGen) from " + file.RelativePath);
            sb.AppendLine("#pragma warning disable");
            if (ns != null)
            {
                sb.AppendLine("namespace " + ns);
                sb.AppendLine("{");
            }
            sb.AppendLine("    partial class " + shortName + (baseType != null ? " : " + Global(baseType) : ""));
            sb.AppendLine("    {");

            var fields = new List<KeyValuePair<string, string>>();
            var seen = new HashSet<string>();
            foreach (var named in file.Names)
            {
                if (!seen.Add(named.Name))
                {
                    spc.ReportDiagnostic(Diagnostic.Create(DuplicateName, Location.None, file.Path, named.Name, "is used twice"));
                    continue;
                }
                if (own != null && own.GetMembers(named.Name).Length > 0)
                {
                    spc.ReportDiagnostic(Diagnostic.Create(DuplicateName, Location.None, file.Path, named.Name, "is already a member of the class"));
                    continue;
                }
                var type = Resolve(compilation, named.Tag, named.ClrNamespace);
                string typeName;
                if (type == null)
                {
                    spc.ReportDiagnostic(Diagnostic.Create(UnknownType, Location.None, file.Path, named.Tag, named.Name));
                    typeName = "object";
                }
                else
                {
                    typeName = Global(type);
                }
                fields.Add(new KeyValuePair<string, string>(named.Name, typeName));
                sb.AppendLine("        internal " + typeName + " " + named.Name + ";");
            }

            var hasInit = own != null && own.GetMembers("InitializeComponent").Length > 0;
            if (!hasInit)
            {
                if (own == null || own.GetMembers("_contentLoaded").Length == 0)
                {
                    sb.AppendLine("        private bool _contentLoaded;");
                }
                sb.AppendLine();
                sb.AppendLine("        public void InitializeComponent()");
                sb.AppendLine("        {");
                sb.AppendLine("            if (_contentLoaded)");
                sb.AppendLine("                return;");
                sb.AppendLine("            _contentLoaded = true;");
                sb.AppendLine("            global::Windows.UI.Xaml.Application.LoadComponent(this, new global::System.Uri(\"ms-appx:///" + file.RelativePath + "\"));");
                foreach (var field in fields)
                {
                    sb.AppendLine("            this." + field.Key + " = (" + field.Value + ")this.FindName(\"" + field.Key + "\");");
                }
                sb.AppendLine("        }");
            }

            if (own != null && own.GetMembers("Connect").Length == 0
                && own.Interfaces.Any(i => i.Name == "IComponentConnector"))
            {
                sb.AppendLine();
                sb.AppendLine("        public void Connect(int connectionId, object target)");
                sb.AppendLine("        {");
                sb.AppendLine("        }");
            }

            sb.AppendLine("    }");
            if (ns != null)
            {
                sb.AppendLine("}");
            }
            spc.AddSource(HintName(file.RelativePath) + ".g.cs", SourceText.From(sb.ToString(), Encoding.UTF8));
        }

        private static string HintName(string relativePath)
        {
            var chars = relativePath.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray();
            return new string(chars);
        }

        // The provider App asks for: a small IXamlType for each of the app's x:Class types.
        private static void EmitTypeInfo(SourceProductionContext spc, ImmutableArray<string> classes, Compilation compilation)
        {
            var known = classes.Distinct().OrderBy(c => c, StringComparer.Ordinal)
                .Where(c => compilation.GetTypeByMetadataName(c) != null).ToList();

            var sb = new StringBuilder();
            sb.AppendLine("// <auto-generated/> by the XAML build step of the Windows Runtime stand-in (stubs/XamlGen)");
            sb.AppendLine("#pragma warning disable");
            sb.AppendLine("namespace quavefen_en_XamlTypeInfo");
            sb.AppendLine("{");
            sb.AppendLine("    internal sealed class XamlTypeInfoProvider");
            sb.AppendLine("    {");
            sb.AppendLine("        private static readonly global::System.Collections.Generic.Dictionary<string, global::System.Type> Types =");
            sb.AppendLine("            new global::System.Collections.Generic.Dictionary<string, global::System.Type>");
            sb.AppendLine("            {");
            foreach (var c in known)
            {
                sb.AppendLine("                { \"" + c + "\", typeof(global::" + c + ") },");
            }
            sb.AppendLine("            };");
            sb.AppendLine();
            sb.AppendLine("        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByType(global::System.Type type)");
            sb.AppendLine("        {");
            sb.AppendLine("            return type == null ? null : GetXamlTypeByName(type.FullName);");
            sb.AppendLine("        }");
            sb.AppendLine();
            sb.AppendLine("        public global::Windows.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)");
            sb.AppendLine("        {");
            sb.AppendLine("            global::System.Type type;");
            sb.AppendLine("            return typeName != null && Types.TryGetValue(typeName, out type) ? new UserType(type) : null;");
            sb.AppendLine("        }");
            sb.AppendLine();
            sb.AppendLine(UserType);
            sb.AppendLine("    }");
            sb.AppendLine("}");
            spc.AddSource("XamlTypeInfo.g.cs", SourceText.From(sb.ToString(), Encoding.UTF8));
        }

        // The IXamlType of one of the app's x:Class types: the type, its name, and making an instance.
        private const string UserType = @"        private sealed class UserType : global::Windows.UI.Xaml.Markup.IXamlType
        {
            private readonly global::System.Type _type;
            public UserType(global::System.Type type) { _type = type; }
            public global::Windows.UI.Xaml.Markup.IXamlType BaseType { get { return null; } }
            public string FullName { get { return _type.FullName; } }
            public bool IsConstructible { get { return true; } }
            public global::System.Type UnderlyingType { get { return _type; } }
            public object ActivateInstance() { return global::System.Activator.CreateInstance(_type); }
        }";
    }
}
