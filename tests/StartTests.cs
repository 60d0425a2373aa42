/*
 * Checks that starting the shared program context with TestApp.Start yields a main panel and
 * properties, loads the built-in configuration defaults into the AppContext singleton, and puts
 * the expected image buttons into the panel. A recursive walk over the control tree collects
 * nested controls, so buttons inside child containers are found too.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using app2.contextContr;
using app2.customGui;
using Redas.All.ClassLibrary.Comunication;
using Xunit;
using AppContext = app2.contextContr.AppContext;

namespace app2.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Walks depth first, yielding each child before its own descendants, so controls at any
        /// nesting depth are reached.
        /// </summary>
        static IEnumerable<Control> allControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in allControls(c))
                {
                    yield return inner;
                }
            }
        }

        [Fact]
        public void MainSequenceBuildsContextAndMainPanelFromConfigDefaults()
        {
            ControllContext cc = TestApp.Start();

            Assert.NotNull(cc.MainPanel);
            Assert.NotNull(cc.Properties);
            // Config defaults from the code, with no measureAppCfg.xml shipped.
            Assert.Contains("RED4WM010", AppContext.InstanceAC.MainValuesCodesD.Keys);
            Assert.Equal(new[] { RedasMeter.eCommand.SetRozsireny_1Bh, RedasMeter.eCommand.CMD_NULOVANI_MAX_S1 },
                AppContext.InstanceAC.DeviceCommandMappingD["RED4WM010"]);
            Assert.Equal(6, AppContext.InstanceAC.ExportIconSettingsList.Count);
            Assert.Equal("všechny odečty", AppContext.InstanceAC.ExportIconSettingsList[2].Message);

            // The toolbar: one button of each swapping pair is in the panel.
            string[] names = allControls(cc.MainPanel).OfType<MyImageButton>().Select(b => b.Name).OrderBy(n => n).ToArray();
            // The names are sorted first, so the order in which controls were added does not
            // matter.
            Assert.Equal(new[] { "export", "goDown", "goUp", "notFilled", "record" }, names);
        }
    }
}
