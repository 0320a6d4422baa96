/*
 * Tests for the Game1 simulation and its menu, driven frame by frame through RunOneFrame, with
 * keyboard states written straight into jC's input manager. It also defines FixedRandom, which the
 * other test files use, and the TestGame helpers. Game1 keeps much of its state in statics (jC,
 * jNeuron's values, WaitCnt), so parallel test runs are turned off for the whole assembly, and a
 * test that swaps a static puts it back in finally.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Cmn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace velvotra.Tests
{
    // Next, Next(min, max) and NextDouble give set values.
    class FixedRandom : Random
    {
        /// <summary>
        /// Returned by Next(); the ranged Next always returns its minimum, whatever this field
        /// holds.
        /// </summary>
        public int Value;
        public double Double;
        public override int Next() { return Value; }
        public override int Next(int minValue, int maxValue) { return minValue; }
        public override double NextDouble() { return Double; }
    }

    static class TestGame
    {
        /// <summary>
        /// Running one frame initialises the game and loads its content before a test drives it.
        /// </summary>
        public static Game1 Start()
        {
            Game1 game = new Game1();
            game.RunOneFrame();
            return game;
        }

        // Game1.Update reads the states that jInputMgr refreshes only after it, in base.Update.
        public static void Frame(Game1 game, Keys[] pre, params Keys[] now)
        {
            jC.InputMgr.PreKeyS = new KeyboardState(pre);
            jC.InputMgr.KeyS = new KeyboardState(now);
            game.RunOneFrame();
        }

        public static void Press(Game1 game, Keys key)
        {
            // An empty previous state makes the key a fresh press for that one frame.
            Frame(game, new Keys[0], key);
        }
    }

    public class GameTests
    {
        [Fact]
        public void FieldRunsOnTheWorkerThreads()
        {
            // About a second of real time passes over 100 frames; the field texture is then split
            // by index into three equal runs of texels, and each run must hold something that is
            // not black.
            using (Game1 game = TestGame.Start())
            {
                for (int i = 0; i < 100; i++)
                {
                    Thread.Sleep(10);
                    game.RunOneFrame();
                }
                Color[] tex = new Color[Game1.NeuronAryW * Game1.NeuronAryH];
                game.MainTex.GetData(tex);
                // 三つのスレッドがそれぞれの帯を動かしている
                for (int band = 0; band < Game1.BunkatuNum; band++)
                {
                    int lit = 0;
                    for (int i = band * tex.Length / 3; i < (band + 1) * tex.Length / 3; i++)
                        if (tex[i] != Color.Black) lit++;
                    Assert.True(lit > 0, "band " + band);
                }
            }
        }

        [Fact]
        public void FiringExcitesTheNeighboursAndRestrainsTheRing()
        {
            Game1 game = new Game1();
            game.DisposeF = true;   // the workers leave at once: this test steps the field itself
            game.RunOneFrame();
            using (game)
            {
                // Potential 2, twice the threshold, is queued and then moved in, so the next
                // Update fires well above the threshold.
                jNeuron n = game.NeuronAry[0, 0, 4];
                n.Yoyaku = 2 * jNeuron.HakkaSikii;
                n.YoyakuAdd();
                n.Update(120, Game1.Rand1);
                Assert.True(n.HakkaF);
                Assert.NotEqual(Color.Black, n.Col);

                // The test expects UpdateNeuron to give HakkaTame to the 3×3 block round the fired
                // neuron, -HakkaYokusei to the ring at distance 2, and nothing to the centre.
                game.UpdateNeuron(0, 0, 4);
                for (int dx = -2; dx <= 2; dx++)
                {
                    // Worked: dx = -2, dz = 1 looks at column NeuronAryW - 2, row 1, which is in
                    // the ring.
                    for (int dz = -2; dz <= 2; dz++)
                    {
                        // the field wraps round at its edges
                        float yoyaku = game.NeuronAry[(dx + Game1.NeuronAryW) % Game1.NeuronAryW,
                            (dz + Game1.NeuronAryH) % Game1.NeuronAryH, 4].Yoyaku;
                        if (dx == 0 && dz == 0) Assert.Equal(0, yoyaku);
                        else if (Math.Abs(dx) <= 1 && Math.Abs(dz) <= 1) Assert.Equal(jNeuron.HakkaTame, yoyaku);
                        else Assert.Equal(-jNeuron.HakkaYokusei, yoyaku);
                    }
                }
                // Three columns away is outside the ring, so it gets nothing.
                Assert.Equal(0, game.NeuronAry[3, 0, 4].Yoyaku);

                // Update hands the queued input on to every neuron
                game.RunOneFrame();
                // After the frame, the HakkaTame queued at [1, 1, 4] has been moved into its
                // potential, leaving 0 queued.
                Assert.Equal(0, game.NeuronAry[1, 1, 4].Yoyaku);
            }
        }

        [Fact]
        public void UpAndDownSelectRowsWrappingAndBringTheMenuBack()
        {
            using (Game1 game = TestGame.Start())
            {
                // Up from the first row wraps round to row 9, the last, and Down from row 9 wraps
                // round to 0.
                TestGame.Press(game, Keys.Up);
                Assert.Equal(9, game.KoumokuID);
                TestGame.Press(game, Keys.Down);
                Assert.Equal(0, game.KoumokuID);
                TestGame.Press(game, Keys.Down);
                Assert.Equal(1, game.KoumokuID);

                // a held key moves once
                TestGame.Frame(game, new[] { Keys.Down }, Keys.Down);
                Assert.Equal(1, game.KoumokuID);

                // With the menu counter at 0, a Down press sets KesiCnt back to KesiCntMax.
                game.KesiCnt = 0;
                TestGame.Press(game, Keys.Down);
                Assert.Equal(Game1.KesiCntMax, game.KesiCnt);
            }
        }

        [Fact]
        public void LeftAndRightChangeTheSelectedValue()
        {
            using (Game1 game = TestGame.Start())
            {
                // Rows 0 to 6 map to More, HakkaTame, HakkaYokusei, NoisePow, HakkaCntMax,
                // aColSyuukiAdd and Fps; the first four step by 0.01 and the rest by 1.
                Func<float>[] values = {
                    () => jNeuron.More, () => jNeuron.HakkaTame, () => jNeuron.HakkaYokusei,
                    () => jNeuron.NoisePow, () => jNeuron.HakkaCntMax, () => game.aColSyuukiAdd,
                    () => game.Fps };
                float[] steps = { 0.01f, 0.01f, 0.01f, 0.01f, 1, 1, 1 };
                for (int row = 0; row < values.Length; row++)
                {
                    game.KoumokuID = row;
                    float before = values[row]();
                    // One Right followed by two Lefts leaves each value one step below where it
                    // began.
                    TestGame.Press(game, Keys.Right);
                    Assert.Equal(before + steps[row], values[row](), 4);
                    TestGame.Press(game, Keys.Left);
                    TestGame.Press(game, Keys.Left);
                    Assert.Equal(before - steps[row], values[row](), 4);
                }
                // The Fps row ended one below its start of 60, at 59, so the wait per frame is
                // 1000/59 ms.
                Assert.Equal(1000.0 / 59, Game1.WaitCnt, 4);

                // Fps does not go below 1, and at 1 the wait is a full 1000 ms.
                game.Fps = 1;
                TestGame.Press(game, Keys.Left);
                Assert.Equal(1, game.Fps);
                Assert.Equal(1000.0, Game1.WaitCnt, 4);
            }
        }

        [Fact]
        public void MenuHidesOnHideMenuOrByItself()
        {
            using (Game1 game = TestGame.Start())
            {
                // Right on row 7 hides the menu by setting KesiCnt to 0.
                game.KoumokuID = 7;
                TestGame.Press(game, Keys.Right);
                Assert.Equal(0, game.KesiCnt);

                // Without a key, KesiCnt falls by one each frame and stays at 0 once it gets
                // there: 2, 1, 0, 0.
                game.KesiCnt = 2;
                game.RunOneFrame();
                Assert.Equal(1, game.KesiCnt);
                game.RunOneFrame();
                game.RunOneFrame();
                Assert.Equal(0, game.KesiCnt);
            }
        }

        [Fact]
        public void ResetPutsBackTheStartValues()
        {
            using (Game1 game = TestGame.Start())
            {
                // Every menu value is set to 3 so that each restore can be seen; Left on row 8
                // must bring back all the start values and recompute the wait for 60 fps.
                jNeuron.More = jNeuron.HakkaTame = jNeuron.HakkaYokusei = jNeuron.NoisePow = jNeuron.HakkaCntMax = 3;
                game.aColSyuukiAdd = 3;
                game.Fps = 3;
                game.KoumokuID = 8;
                TestGame.Press(game, Keys.Left);
                Assert.Equal(new float[] { 0.1f, 0.5f, 0.1f, 0.2f, 10, 1, 60 }, new[] {
                    jNeuron.More, jNeuron.HakkaTame, jNeuron.HakkaYokusei, jNeuron.NoisePow,
                    jNeuron.HakkaCntMax, game.aColSyuukiAdd, game.Fps });
                Assert.Equal(1000.0 / 60, Game1.WaitCnt, 4);
            }
        }

        [Fact]
        public void ToggleFullScreenSwitchesOnAKeyPress()
        {
            using (Game1 game = TestGame.Start())
            {
                GraphicsDeviceManager graphics = (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager));
                // Row 9 toggles full screen on a fresh press of Right or Left, and a held Left
                // changes nothing; turning full screen off restores the back buffer to BackW ×
                // BackH.
                game.KoumokuID = 9;
                TestGame.Press(game, Keys.Right);
                Assert.True(graphics.IsFullScreen);
                TestGame.Frame(game, new[] { Keys.Left }, Keys.Left);
                Assert.True(graphics.IsFullScreen);
                TestGame.Press(game, Keys.Left);
                Assert.False(graphics.IsFullScreen);
                Assert.Equal(new Point(game.BackW, game.BackH),
                    new Point(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight));
            }
        }

        [Fact]
        public void DisposingEndsTheWorkers()
        {
            // The game runs one more frame and is then disposed, and 100 ms is given for the
            // workers to leave.
            Game1 game = TestGame.Start();
            game.RunOneFrame();
            game.Dispose();
            Thread.Sleep(100);
            // EndF is cleared and game time jumps an hour ahead; the test treats any flag set
            // during the next 300 ms as a worker that did not end.
            Array.Clear(game.EndF);
            // a worker still running would step the field on this jump in time
            jC.GTime = new GameTime(TimeSpan.FromHours(1), TimeSpan.Zero);
            Thread.Sleep(300);
            Assert.Equal(new bool[4], game.EndF);
        }

        [Fact]
        public void RandPlayPicksASongFromTheMusicFolderOrTheBgm()
        {
            // A unique temporary folder, holding one album with one .ogg copied from the game's
            // content, serves as the music folder.
            string music = Path.Combine(Path.GetTempPath(), "velvotra-music-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(music, "Album"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Content/BGM/AUOTorneLixMusic.ogg"),
                Path.Combine(music, "Album", "tune.ogg"));
            string old = Environment.GetEnvironmentVariable("XDG_MUSIC_DIR");
            // On Linux, .NET takes Environment.SpecialFolder.MyMusic from XDG_MUSIC_DIR, which is
            // the folder the media library reads.
            Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", music);
            // jC.Rand is swapped for a FixedRandom and put back in finally, along with the
            // environment variable and the temporary folder.
            Random oldRand = jC.Rand;
            try
            {
                using (Game1 game = TestGame.Start())
                {
                    FixedRandom rand = new FixedRandom();
                    jC.Rand = rand;
                    // With Next() returning 1, the library's song plays; its name is the file name
                    // without .ogg.
                    rand.Value = 1;
                    game.RandPlay();
                    Assert.Equal("tune", MediaPlayer.Queue.ActiveSong.Name);
                    rand.Value = 10;   // one time in ten
                    game.RandPlay();
                    // Next() returning 10 selects the game's own bgm instead.
                    Assert.Same(game.bgm, MediaPlayer.Queue.ActiveSong);
                    MediaPlayer.Stop();
                }
            }
            finally
            {
                jC.Rand = oldRand;
                Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", old);
                Directory.Delete(music, true);
            }
        }
    }
}
