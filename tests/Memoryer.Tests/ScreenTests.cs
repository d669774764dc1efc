/*
 * Opens screens directly as the first scene of a Game, with no Service and no login: Setting,
 * KnowTree and Example.
 */
using Xunit;

namespace Memoryer.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void SettingShowsTheVersionAndGoesBackToMain()
        {
            Game game = new Game("Setting");
            // Do with no commands returns what the scene printed as it started.
            Assert.Contains("[text] Setting/tVer = Memoryer语法学习系统 0.0.0", game.Do());
            Assert.Contains("[scene] Main", game.Do("click bBack"));
        }

        [Fact]
        public void KnowTreeSwitchesTabsAndShowsTheIntroOfAWord()
        {
            Game game = new Game("KnowTree");
            Assert.Contains("[shown] KnowTree/pWord", game.Do());
            string printed = game.Do("click bSenPage");
            Assert.Contains("[hidden] KnowTree/pWord", printed);
            Assert.Contains("[shown] KnowTree/pSen", printed);
            // The tab button of the page now shown is not interactable.
            Assert.Contains("[refused] KnowTree/bSenPage is not interactable", game.Do("click bSenPage"));
            Assert.Contains("[shown] KnowTree/pIntro", game.Do("click bWord3"));
            Assert.Contains("[hidden] KnowTree/pIntro", game.Do("click bIntroOk"));
        }

        [Fact]
        public void ExampleCompressesAndDecompressesAText()
        {
            string printed = new Game("Example").Do();
            string plain = "El perro de San Roque no tiene rabo porque Ramón Rodríguez se lo ha robado.";
            // Example prints the plain text five times, a Base64-alphabet compressed form, and a
            // decompressed text equal to the plain one. The doubled backslashes match the escaped
            // line breaks.
            Assert.Matches("Plain text: (" + plain + "){5}\\\\n\\\\nCompressed: [A-Za-z0-9+/=]+\\\\n\\\\nDecompressed: (" + plain + "){5}$", printed.Trim());
        }
    }
}
