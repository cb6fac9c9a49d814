// Stand-in for the Visual Basic Editor (VBE) of Excel: its command bars, with one menu bar that holds
// the Add-Ins menu, and the click events that the VBE raises through COM connection points.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace VbeStandIn
{
    public sealed class CommandBars
    {
        private readonly List<CommandBar> _bars = new List<CommandBar>();

        public CommandBars()
        {
            // Only one bar is built here, the menu bar holding the Add-Ins popup, while the VBE
            // itself has several command bars, such as the standard toolbar and the code window's
            // context menu.
            var menuBar = new CommandBar("Menu Bar", 1);
            CommandBarControl addIns = menuBar.Controls.Add(10, 30038, Type.Missing, Type.Missing, false);
            addIns.Caption = "アドイン(&A)";
            _bars.Add(menuBar);
        }

        public int Count => _bars.Count;

        public CommandBar Item(int index) => _bars[index - 1];

        [System.Runtime.CompilerServices.IndexerName("Named")]
        public CommandBar this[string name] => _bars.First(bar => bar.Name == name);

        /// <summary>The controls with the tag, or null when there are none.</summary>
        public CommandBarControls FindControls(object type, object id, object tag, object visible)
        {
            var found = new CommandBarControls();
            // Only the tag is compared here, and the type, id and visible arguments are ignored,
            // whereas Office's FindControls filters on each criterion it is given.
            found.List.AddRange(AllControls().Where(control => Equals(control.Tag, tag)));
            return found.Count == 0 ? null : found;
        }

        internal IEnumerable<CommandBarControl> AllControls() => _bars.SelectMany(bar => Walk(bar.Controls));

        private static IEnumerable<CommandBarControl> Walk(CommandBarControls controls) =>
            controls.List.SelectMany(control => new[] { control }.Concat(control.Controls == null ? Enumerable.Empty<CommandBarControl>() : Walk(control.Controls)));
    }

    public sealed class CommandBar
    {
        internal CommandBar(string name, int type)
        {
            Name = name;
            Type = type;
            Controls = new CommandBarControls();
        }

        internal string Name { get; }

        /// <summary>1 = menu bar.</summary>
        public int Type { get; }

        public CommandBarControls Controls { get; }
    }

    public sealed class CommandBarControls
    {
        internal readonly List<CommandBarControl> List = new List<CommandBarControl>();

        public int Count => List.Count;

        public CommandBarControl Item(int index) => List[index - 1];

        /// <summary>Type 1 is a button (the default), 10 a popup; a custom button has Id 1.</summary>
        public CommandBarControl Add(object type, object id, object parameter, object before, object temporary)
        {
            var control = new CommandBarControl(this, type is int kind ? kind : 1, id is int number ? number : 1);
            // The before, parameter and temporary arguments are ignored, so the control always
            // goes to the end, whereas in Office the before argument sets the new control's
            // position.
            List.Add(control);
            return control;
        }
    }

    public sealed class CommandBarControl
    {
        /// <summary>The events interface of a click sink, as the VBE calls it.</summary>
        internal static readonly Guid ClickEventsId = new Guid("0002E131-0000-0000-C000-000000000046");

        private readonly CommandBarControls _parent;
        internal readonly Dictionary<int, object> Sinks = new Dictionary<int, object>();

        internal CommandBarControl(CommandBarControls parent, int type, int id)
        {
            _parent = parent;
            Type = type;
            Id = id;
            Controls = type == 10 ? new CommandBarControls() : null;
        }

        public int Id { get; }

        public int Type { get; }

        public string Caption { get; set; }

        public string Tag { get; set; } = string.Empty;

        public string TooltipText { get; set; }

        public CommandBarControls Controls { get; }

        public void Delete() => _parent.List.Remove(this);

        /// <summary>The click: each advised sink gets Click(control, ref handled, ref cancelDefault).</summary>
        public void Execute()
        {
            foreach (object sink in Sinks.Values.ToList())
            {
                Type events = sink.GetType().GetInterfaces().First(type => type.GUID == ClickEventsId);
                MethodInfo click = events.GetMethods().First(method => method.GetCustomAttribute<DispIdAttribute>()?.Value == 1);
                click.Invoke(sink, new object[] { this, false, false });
            }
        }
    }

    public sealed class Events
    {
        public CommandBarEventsIndex CommandBarEvents { get; } = new CommandBarEventsIndex();
    }

    public sealed class CommandBarEventsIndex
    {
        public object this[object control] => new CommandBarEventSource((CommandBarControl)control);
    }

    /// <summary>The click events of one control, offered through a COM connection point.</summary>
    public sealed class CommandBarEventSource : IConnectionPointContainer, IConnectionPoint
    {
        private static int _nextCookie;
        private readonly CommandBarControl _control;

        internal CommandBarEventSource(CommandBarControl control)
        {
            _control = control;
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            ppCP = riid == CommandBarControl.ClickEventsId ? this : null;
        }

        /// <summary>
        /// This stub throws here, while a COM connection point container returns an enumerator over
        /// its connection points.
        /// </summary>
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotSupportedException();

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = ++_nextCookie;
            _control.Sinks.Add(pdwCookie, pUnkSink);
        }

        public void Unadvise(int dwCookie) => _control.Sinks.Remove(dwCookie);

        public void GetConnectionInterface(out Guid pIID) => throw new NotSupportedException();

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => throw new NotSupportedException();

        public void EnumConnections(out IEnumConnections ppEnum) => throw new NotSupportedException();
    }
}
