/*
 * Checks the add-in's menu wiring against a VbeStandIn VBE. Connecting two add-in instances, one
 * at startup and one after, still leaves a single item under the first control of the first
 * command bar, and one disconnection clears it. A VbeMenuHost keeps every item it adds, sends each
 * click to that item's own handler, and removes its items when disposed.
 */
using System;
using VBEForge.Core.Vbe.Interop;
using VBEForge.Core.Vbe.Menu;
using VBEForge.Export.AddIn;
using VbeStandIn;
using Xunit;

namespace VBEForge.Tests
{
    public class AddInTests
    {
        [Fact]
        public void ConnectionPutsOneItemInTheAddInsMenuAndDisconnectionRemovesIt()
        {
            var vbe = new VBE();
            Array custom = new object[0];
            new ExportAddIn().OnConnection(vbe, ExtConnectMode.Startup, null, ref custom);
            var second = new ExportAddIn();
            // The count of 1 asserted below shows that this second connection added no further
            // item.
            second.OnConnection(vbe, ExtConnectMode.AfterStartup, null, ref custom);

            CommandBarControls addIns = vbe.CommandBars.Item(1).Controls.Item(1).Controls;
            Assert.Equal(1, addIns.Count);
            Assert.Equal("VBE Forge Export", addIns.Item(1).Caption);
            Assert.Equal("VBEForge.Export.MenuItem", addIns.Item(1).Tag);

            // Disconnecting only the second instance is enough to empty the menu.
            second.OnDisconnection(ExtDisconnectMode.UserClosed, ref custom);
            Assert.Equal(0, addIns.Count);
        }

        [Fact]
        public void OneHostKeepsEveryItemItAddsAndEachClickRunsItsOwnHandler()
        {
            var vbe = new VBE();
            CommandBarControls addIns = vbe.CommandBars.Item(1).Controls.Item(1).Controls;
            string clicked = "";
            using (var host = new VbeMenuHost(vbe, "VBEForge.Test.MenuItem", null))
            {
                host.AddMenuItem("One", null, () => clicked += "1");
                host.AddMenuItem("Two", null, () => clicked += "2");
                Assert.Equal(2, addIns.Count);
                // Items are clicked in reverse order, so the result "21" shows that each click
                // reached its own lambda and not a shared handler.
                addIns.Item(2).Execute();
                addIns.Item(1).Execute();
            }
            // Leaving the using block disposes the host, and that is what empties the menu.
            Assert.Equal("21", clicked);
            Assert.Equal(0, addIns.Count);
        }
    }
}
