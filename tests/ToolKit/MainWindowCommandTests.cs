/*
 * Checks the main window's command wiring without running WPF. It collects every Command attribute
 * in the listed XAML files and reads the public static fields of ToolKitCommands and MenuCommands
 * from ToolKit.exe through a MetadataLoadContext. Each command field must have an item. Each
 * item's command, apart from the four designer commands, must have exactly one
 * DataContextCommandBinding in MainView.xaml whose Executed and CanExecute paths resolve against
 * App. A last assertion shows that Resolves can also return false.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using NUnit.Framework;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// The main window's commands, followed through its XAML to App's code: WPF does not run here,
    /// so App's members are read from the program's metadata.
    /// </summary>
    public class MainWindowCommandTests
    {
        /// <summary>
        /// Only these XAML files are searched for items, so a command placed in any other file
        /// counts as having no item.
        /// </summary>
        private static readonly string[] ItemFiles =
        {
            "MainView.xaml", "FileMenuItem.xaml", "EditMenuItem.xaml", "ViewMenuItem.xaml", "DeviceMenuItem.xaml", "ToolsMenuItem.xaml",
            "MainViewToolBar.xaml", "PageToolBar.xaml", "PageHistoryToolBar.xaml", "ConnectionView.xaml"
        };

        /// <summary>
        /// The commands App binds itself while a tool is designed.
        /// </summary>
        private static readonly string[] DesignerCommands = { "ApplicationCommands.Cut", "ApplicationCommands.Copy", "ApplicationCommands.Paste", "ApplicationCommands.Delete" };

        [Test]
        public void EachCommandHasAnItem_AndTheMainWindowBindsItToAnAppHandlerThatIsThere()
        {
            // Bindings are read from MainView.xaml alone, so a binding declared anywhere else is
            // not found.
            XElement[] bindings = XDocument.Parse(Xaml.Text("MainView.xaml")).Descendants().Where(e => e.Name.LocalName == "DataContextCommandBinding").ToArray();
            // Binding elements also carry a Command attribute, so they are left out; otherwise
            // every binding would count as its own item.
            string[] items = ItemFiles.SelectMany(file => XDocument.Parse(Xaml.Text(file)).Descendants())
                .Where(e => e.Name.LocalName != "DataContextCommandBinding" && e.Attribute("Command") != null)
                .Select(e => Command(e.Attribute("Command").Value)).ToArray();
            string toolKit = Path.Combine(TestContext.CurrentContext.TestDirectory, "ToolKit.exe");
            // The resolver needs every assembly the program references. One path is kept per file
            // name, the first found, so a copy in the test directory wins over the runtime's and
            // the exe comes last.
            string[] assemblies = Directory.GetFiles(TestContext.CurrentContext.TestDirectory, "*.dll")
                .Concat(Directory.GetFiles(RuntimeEnvironment.GetRuntimeDirectory(), "*.dll")).Concat(new[] { toolKit })
                .GroupBy(Path.GetFileName).Select(g => g.First()).ToArray();
            using (var context = new MetadataLoadContext(new PathAssemblyResolver(assemblies)))
            {
                Assembly program = context.LoadFromAssemblyPath(toolKit);
                // Passing true makes a missing App type throw here instead of returning null.
                Type app = program.GetType("Obtanix.ToolKit.App", true);
                string[] commands = new[] { "ToolKitCommands", "MenuCommands" }
                    .SelectMany(name => program.GetTypes().Single(t => t.Name == name).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => name + "." + f.Name))
                    .ToArray();
                // Guards against the loop passing on an empty or wrongly found command list.
                Assert.That(commands.Length, Is.GreaterThan(30));
                foreach (string command in commands)
                {
                    CollectionAssert.Contains(items, command, "an item of " + command);
                }
                // Distinct drops items that appear in several files. The designer commands are
                // left out because App binds them itself while a tool is designed.
                foreach (string command in items.Distinct().Except(DesignerCommands))
                {
                    // SingleOrDefault throws when two bindings share a command, so a duplicate
                    // binding fails the test as well.
                    XElement binding = bindings.SingleOrDefault(b => Command(b.Attribute("Command").Value) == command);
                    Assert.IsNotNull(binding, "the binding of " + command);
                    Assert.IsTrue(Resolves(app, binding.Attribute("Executed").Value, false), command + " runs " + binding.Attribute("Executed").Value);
                    XAttribute canExecute = binding.Attribute("CanExecute");
                    // CanExecute is optional, but when it is present it must resolve to a bool
                    // property or a method that returns bool.
                    Assert.IsTrue(canExecute == null || Resolves(app, canExecute.Value, true), command + " asks " + canExecute);
                }
                Assert.IsTrue(DesignerCommands.All(command => items.Contains(command)), "the edit menu's items");
                // A path that leads nowhere must give false, which shows the checks above can
                // fail.
                Assert.IsFalse(Resolves(app, "HelpMenuViewModel.ShowNothing", false), "a handler that is not there");
            }
        }

        /// <summary>
        /// "ToolKitCommands.OpenTool" of "{x:Static cmd:ToolKitCommands.OpenTool}".
        /// </summary>
        private static string Command(string value)
        {
            // For "{x:Static cmd:ToolKitCommands.OpenTool}" the trim gives "x:Static
            // cmd:ToolKitCommands.OpenTool". IndexOf from index 2 skips the colon of "x:" and
            // finds the one after "cmd", leaving "ToolKitCommands.OpenTool". A value without
            // "x:Static ", such as "ApplicationCommands.Cut", comes back unchanged.
            value = value.Trim('{', '}');
            return value.StartsWith("x:Static ") ? value.Substring(value.IndexOf(':', 2) + 1) : value;
        }

        /// <summary>
        /// Whether the path (properties of App, then the member) ends in a public method taking at
        /// most one argument (returning bool for a can-execute), or in a bool property.
        /// </summary>
        private static bool Resolves(Type type, string path, bool canExecute)
        {
            // DeclaredOnly means members inherited from a base type do not count.
            const BindingFlags Declared = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            string[] parts = path.Split('.');
            // Every part but the last names a property, followed from App through each property's
            // type; "HelpMenuViewModel.ShowNothing" first looks up App.HelpMenuViewModel.
            foreach (string property in parts.Take(parts.Length - 1))
            {
                type = type.GetProperty(property, Declared)?.PropertyType;
                if (type == null)
                {
                    return false;
                }
            }
            string member = parts.Last();
            // A property at the end of the path counts only for CanExecute and only when it is
            // bool, so an Executed path ending in a property fails.
            PropertyInfo flag = type.GetProperty(member, Declared);
            if (flag != null)
            {
                // Types are compared by FullName because those loaded through MetadataLoadContext
                // are never equal to the runtime's typeof(bool).
                return canExecute && flag.PropertyType.FullName == "System.Boolean";
            }
            // Any overload with the member's name and at most one parameter is enough, and for
            // CanExecute it must also return bool.
            return type.GetMethods(Declared).Any(m => m.Name == member && m.GetParameters().Length <= 1
                && (!canExecute || m.ReturnType.FullName == "System.Boolean"));
        }
    }
}
