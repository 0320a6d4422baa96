/*
 * Unit tests for the shared Cmn helpers: jC's Init, colour conversions and random helpers; edge
 * detection and shot vibration in jInputMgr; the queued text drawing of jFontDrawMgr; and the Cmn
 * ThreadPool, which runs update tasks inline or on worker threads. Tests that need the managers
 * construct a Game1, which fills jC's static manager fields, and the tests then read and set those
 * fields directly. Static fields that a test changes are put back in finally blocks, because every
 * test in the assembly sees them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Cmn;
using Xunit;
using ThreadPool = Cmn.ThreadPool;

namespace velvotra.Tests
{
    public class CommonUtilTests
    {
        [Fact]
        public void InitRegistersTheManagersAndTheTimingOverlaysOnlyWhenAsked()
        {
            // The overlays are cleared first because jC holds them in static fields that an
            // earlier test may have filled, so the asserts below show what constructing Game1 does
            // on its own.
            jC.TimeRuler = null;
            jC.FpsCounter = null;
            using (Game1 game = new Game1())
            {
                try
                {
                    // Constructing Game1 alone is enough to put the three managers in its
                    // component list.
                    Assert.Contains(jC.InputMgr, game.Components);
                    Assert.Contains(jC.DebugMgr, game.Components);
                    Assert.Contains(jC.FontDMgr, game.Components);
                    Assert.Null(jC.TimeRuler);
                    Assert.Null(jC.FpsCounter);
                    // Passing true as the second argument is what adds TimeRuler and FpsCounter to
                    // the game's components.
                    jC.Init(game, true, null);
                    Assert.Contains(jC.TimeRuler, game.Components);
                    Assert.Contains(jC.FpsCounter, game.Components);
                }
                finally
                {
                    // Cleared again so that later tests start without overlays left over from this
                    // one.
                    jC.TimeRuler = null;
                    jC.FpsCounter = null;
                }
            }
        }

        [Fact]
        public void HlsAndHsvFromColour()
        {
            Color grey = new Color(128, 128, 128);
            // Grey has no spread between its channels, so hue and saturation are 0 in both models,
            // and lightness and value both equal the single channel, 128/255.
            Assert.Equal(new[] { 0, 0, 128 / 255f }, new[] { jC.getHLSfromColor(grey, 0), jC.getHLSfromColor(grey, 1), jC.getHLSfromColor(grey, 2) });
            Assert.Equal(new[] { 0, 0, 128 / 255f }, new[] { jC.getHSVfromColor(grey, 0), jC.getHSVfromColor(grey, 1), jC.getHSVfromColor(grey, 2) });

            Color c = new Color(200, 100, 50);
            // Worked: max 200/255 and min 50/255 give a lightness just under 0.5, so saturation is
            // (200-50)/(200+50) = 0.6; red is the largest channel, so hue is 60 × (100-50)/150 =
            // 20.
            Assert.Equal(20, jC.getHLSfromColor(c, 0), 3);
            Assert.Equal(0.6f, jC.getHLSfromColor(c, 1), 3);
            // Here lightness is above 0.5, so saturation is (max-min)/(2-max-min), which in 255ths
            // is 127/127 = 1.
            Assert.Equal(1, jC.getHLSfromColor(new Color(255, 128, 128), 1), 3);

            c = new Color(128, 64, 0);
            // Value is max = 128/255, saturation is (max-min)/max = 1, and hue is 60 × (64-0)/128
            // = 30.
            Assert.Equal(new[] { 30, 1, 128 / 255f }, new[] { jC.getHSVfromColor(c, 0), jC.getHSVfromColor(c, 1), jC.getHSVfromColor(c, 2) });

            // below 0 degrees the hue wraps round
            c = new Color(255, 0, 128);
            // Red is the largest channel and blue is above green, so 60 × (0-128)/255 ≈ -30.1 has
            // 360 added, giving 329.9; an index past the three components gives 0.
            Assert.Equal(329.9f, jC.getHLSfromColor(c, 0), 1);
            Assert.Equal(329.9f, jC.getHSVfromColor(c, 0), 1);
            Assert.Equal(0, jC.getHLSfromColor(c, 3));
        }

        [Fact]
        public void ColourFromHlsAndHsv()
        {
            // At half lightness and full saturation the result is the pure hue; lightness 0.75
            // mixes in white, so the other two channels come out at half intensity, 128.
            Assert.Equal(new Color(255, 0, 0), jC.getRGBColorFromHLS(0, 1, 0.5f));
            Assert.Equal(new Color(255, 128, 128), jC.getRGBColorFromHLS(0, 1, 0.75f));
            Assert.Equal(new Color(0, 0, 255), jC.getRGBColorFromHLS(240, 1, 0.5f));
            // With no saturation the hue has no effect and every channel equals the lightness.
            Assert.Equal(new Color(128, 128, 128), jC.getRGBColorFromHLS(200, 0, 128 / 255f));

            // Hues 30, 90, … 330 lie halfway through each 60° sector, so in each colour one
            // channel is full, one is empty and one is at half.
            Color[] sectors = { new Color(255, 128, 0), new Color(128, 255, 0), new Color(0, 255, 128),
                new Color(0, 128, 255), new Color(128, 0, 255), new Color(255, 0, 128) };
            for (int i = 0; i < 6; i++)
                Assert.Equal(sectors[i], jC.getRGBColorFromHSV(30 + 60 * i, 1, 1));
            // Zero saturation again gives grey at the given value, whatever the hue.
            Assert.Equal(new Color(128, 128, 128), jC.getRGBColorFromHSV(200, 0, 128 / 255f));
        }

        [Fact]
        public void YuvComponents()
        {
            Color red = new Color(255, 0, 0);
            // For pure red, Y = 0.299 × 255 ≈ 76.2, U = -0.169 × 255 ≈ -43.1 and V = 0.5 × 255 =
            // 127.5, with no offset added; index 3 is out of range and gives 0.
            Assert.Equal(76.2f, jC.getYUVfromColor(red, 0), 1);
            Assert.Equal(-43.1f, jC.getYUVfromColor(red, 1), 1);
            Assert.Equal(127.5f, jC.getYUVfromColor(red, 2), 1);
            Assert.Equal(0, jC.getYUVfromColor(red, 3));
        }

        [Fact]
        public void RandomHelpersStayInTheirRanges()
        {
            // FixedRandom's NextDouble returns its Double field, which is 0 until set, and the
            // expected results below follow from that draw.
            FixedRandom rand = new FixedRandom();
            Assert.Equal(0, rand.NextF());
            // The asserted float results fit min + draw × (max - min): 2 + 0 × 2 = 2 here, and 2 +
            // 0.25 × 2 = 2.5 below.
            Assert.Equal(2, rand.Range(2f, 4f));
            Assert.Equal(-3, rand.Range(-3, 3));
            rand.Double = 0.25;
            Assert.Equal(2.5f, rand.Range(2f, 4f));
            // A draw just under 1 must keep the results within their bounds: the float results
            // reach at most 1 and 4, and the integer range from 0 to 10 gives 9, so its upper
            // bound is never returned.
            rand.Double = 0.9999999;
            Assert.InRange(rand.NextF(), 0.99f, 1);
            Assert.InRange(rand.Range(2f, 4f), 3.99f, 4);
            Assert.Equal(9, rand.Range(0, 10));
        }
    }

    /// <summary>
    /// Current and previous input states are set by hand: a press needs the control down now and up
    /// in the previous state, and a release needs the reverse.
    /// </summary>
    public class InputMgrTests
    {
        [Fact]
        public void PressAndReleaseEdges()
        {
            using (Game1 game = new Game1())
            {
                jInputMgr input = jC.InputMgr;
                // The previous keyboard state is still empty here, so A counts as newly pressed.
                input.KeyS = new KeyboardState(Keys.A);
                Assert.True(input.IsKeyPress(Keys.A));
                Assert.False(input.IsKeyPress(Keys.B));
                // Copying the current state into the previous one turns A into a held key, which
                // no longer counts as a press.
                input.PreKeyS = input.KeyS;
                Assert.False(input.IsKeyPress(Keys.A));

                GamePadState up = new GamePadState();
                // The triggers are left 0 and right 1, and button A is down; GPS is indexed by
                // player, so slot 1 is PlayerIndex.Two.
                GamePadState down = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(0, 1),
                    new GamePadButtons(Buttons.A), new GamePadDPad());
                input.GPS[1] = down;
                Assert.True(input.IsButtonPress(PlayerIndex.Two, Buttons.A));
                Assert.False(input.IsButtonPress(PlayerIndex.One, Buttons.A));
                // Without a player index, player two's press is still seen.
                Assert.True(input.IsButtonPress(Buttons.A));
                // Integer indexes outside 0 to 3 give false instead of an error.
                Assert.False(input.IsButtonPress(-1, Buttons.A));
                Assert.False(input.IsButtonPress(4, Buttons.A));
                Assert.True(input.TriggersRightPress(PlayerIndex.Two));
                // A release needs the button down in PreGPS, which still holds the default state
                // at this point.
                Assert.False(input.IsButtonRelease(PlayerIndex.Two, Buttons.A));

                input.PreGPS[1] = down;
                input.GPS[1] = up;
                // Down before and up now: the button and the trigger both report a release, and
                // the trigger no longer reports a press.
                Assert.True(input.IsButtonRelease(PlayerIndex.Two, Buttons.A));
                Assert.True(input.TriggersRightRelease(PlayerIndex.Two));
                Assert.False(input.TriggersRightPress(PlayerIndex.Two));

                // MouseState takes the position, the scroll value, then the left, middle and right
                // buttons and the two extra buttons; here only the left button is down.
                input.MouseS = new MouseState(0, 0, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
                Assert.True(input.IsMouseLeftButtonPress());
                Assert.False(input.IsMouseRightButtonPress());
                input.PreMouseS = new MouseState();
                // The sixth argument is the right button, and PreMouseS was reset to all buttons
                // released, so this counts as a press.
                input.MouseS = new MouseState(0, 0, 0, ButtonState.Released, ButtonState.Released, ButtonState.Pressed, ButtonState.Released, ButtonState.Released);
                Assert.True(input.IsMouseRightButtonPress());
            }
        }

        [Fact]
        public void ShotVibrationCountsDownThenStops()
        {
            using (Game1 game = new Game1())
            {
                jInputMgr input = jC.InputMgr;
                GameTime tenth = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1));
                // PlayerIndex.Three uses slot 2; with 0.15 s set and 0.1 s per update, the first
                // update leaves 0.05 s.
                input.ShotVibration(PlayerIndex.Three, 1, 1, 0.15);
                input.Update(tenth);
                Assert.Equal(0.05, input.ShotVibRemain[2], 3);
                input.Update(tenth);
                // The second update uses up the time, but the flag stays set until the third
                // update, so the vibration ends on the update after the one that uses up its time.
                Assert.True(input.ShotVibRemainF[2]);
                input.Update(tenth);
                Assert.False(input.ShotVibRemainF[2]);
            }
        }
    }

    public class FontDrawMgrTests
    {
        [Fact]
        public void QueuedTextIsDrawnOnceInItsBoxAtTheTopLeft()
        {
            // The first frame creates the graphics device that the render target needs.
            Game1 game = new Game1();
            game.DisposeF = true;
            game.RunOneFrame();
            using (game)
            using (RenderTarget2D target = new RenderTarget2D(game.GraphicsDevice, game.BackW, game.BackH))
            {
                jFontDrawMgr font = jC.FontDMgr;
                // The background box has to match the measured size of this same text.
                Vector2 size = font.UmeFont.MeasureString("Leak 0.10");
                font.Add(new jFontBuf(font.UmeFont, "Leak 0.10", Vector2.Zero, Color.White, 1));
                Color[] px = DrawTo(game, target);

                // Pixels of exactly (0, 0, 80) are taken as the box behind the text, and their
                // bounding rectangle is grown one pixel at a time with Rectangle.Union.
                Rectangle box = Rectangle.Empty;
                for (int i = 0; i < px.Length; i++)
                {
                    if (px[i].R == 0 && px[i].G == 0 && px[i].B == 80)
                        box = box == Rectangle.Empty ? new Rectangle(i % target.Width, i / target.Width, 1, 1)
                            : Rectangle.Union(box, new Rectangle(i % target.Width, i / target.Width, 1, 1));
                }
                // The text was queued at (0, 0), yet the box must have the measured text size and
                // sit 1 to 20 pixels in from the top-left corner.
                Assert.Equal(new Point((int)size.X, (int)size.Y), box.Size);
                Assert.InRange(box.X, 1, 20);
                Assert.InRange(box.Y, 1, 20);
                int text = 0;
                // White text shows up as pixels with a high red channel; every pixel with any
                // colour must lie inside the box.
                for (int i = 0; i < px.Length; i++)
                {
                    if (px[i].R > 128) text++;
                    if (px[i].R != 0 || px[i].G != 0 || px[i].B != 0)
                        Assert.True(box.Contains(i % target.Width, i / target.Width));
                }
                Assert.True(text > 0);

                // A second draw with nothing new queued leaves the target transparent, so each
                // queued entry is drawn only once.
                Assert.Empty(Array.FindAll(DrawTo(game, target), p => p != Color.Transparent));
            }
        }

        /// <summary>
        /// Draws the font manager straight onto the target, outside the game loop, and returns its
        /// pixels row by row, so pixel i is at (i % width, i / width).
        /// </summary>
        static Color[] DrawTo(Game1 game, RenderTarget2D target)
        {
            game.GraphicsDevice.SetRenderTarget(target);
            game.GraphicsDevice.Clear(Color.Transparent);
            jC.FontDMgr.Draw(new GameTime());
            game.GraphicsDevice.SetRenderTarget(null);
            Color[] px = new Color[target.Width * target.Height];
            target.GetData(px);
            return px;
        }
    }

    /// <summary>
    /// xUnit creates a new instance for each test and calls Dispose after it, so every test gets
    /// its own Game, pool and result list; each test assigns pool before using it.
    /// </summary>
    public class ThreadPoolTests : IDisposable
    {
        Game game = new Game();
        ThreadPool pool;
        GameTime time = new GameTime();
        List<int> ran = new List<int>();

        public void Dispose()
        {
            pool.Dispose();
            game.Dispose();
        }

        /// <summary>
        /// Makes a task that sleeps and then records its id, or, when id is 0, the managed id of
        /// the thread that ran it; ran is locked because worker threads add to it at the same time.
        /// </summary>
        UpdateFunction Task(int id, int sleep)
        {
            return gt =>
            {
                Thread.Sleep(sleep);
                lock (ran) ran.Add(id == 0 ? Thread.CurrentThread.ManagedThreadId : id);
            };
        }

        [Fact]
        public void WithNoThreadsTasksRunInlineInOrder()
        {
            // With zero threads, Update runs the queued tasks on the calling thread in the order
            // they were added.
            pool = new ThreadPool(game, 0);
            pool.AddQueue(Task(1, 0));
            pool.AddQueue(Task(2, 0));
            pool.Update(time);
            Assert.Equal(new[] { 1, 2 }, ran);
            // Both 5 and a negative count are out of range for MaxThreads.
            Assert.Throws<ArgumentOutOfRangeException>(() => pool.MaxThreads = 5);
            Assert.Throws<ArgumentOutOfRangeException>(() => pool.MaxThreads = -1);
        }

        [Fact]
        public void StartWithExitwaitWaitsForItsWorkers()
        {
            // Each of the two workers takes one 100 ms task; Start with exitwait true returns only
            // after both tasks have recorded, and neither ran on the test thread.
            pool = new ThreadPool(game, 2);
            pool.AddQueue(Task(0, 100));
            pool.AddQueue(Task(0, 100));
            pool.Start(time, true);
            Assert.Equal(2, ran.Count);
            Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, ran);
        }

        [Fact]
        public void StartWithoutExitwaitLeavesTasksQueuedWhileWorkersAreBusy()
        {
            // The first task holds the single worker until the gate opens, so the second task must
            // still be queued 100 ms later.
            pool = new ThreadPool(game, 1);
            ManualResetEventSlim gate = new ManualResetEventSlim();
            pool.AddQueue(gt => gate.Wait());
            pool.AddQueue(Task(2, 0));
            pool.Start(time, false);
            Thread.Sleep(100);
            Assert.Empty(ran);
            gate.Set();
            Thread.Sleep(100);
            // Once the gate is open, a waiting Start runs the task that was left queued.
            pool.Start(time, true);
            Assert.Equal(new[] { 2 }, ran);
        }

        [Fact]
        public void StopLetsTheRunningTaskEndBeforeARestart()
        {
            // Stop comes 50 ms into a 200 ms task; the restart must not run task 2 until task 1
            // has finished, so the list reads 1 then 2.
            pool = new ThreadPool(game, 1);
            pool.AddQueue(Task(1, 200));
            pool.Start(time, false);
            Thread.Sleep(50);
            pool.Stop();
            pool.AddQueue(Task(2, 300));
            pool.Start(time, true);
            Assert.Equal(new[] { 1, 2 }, ran);
        }

        [Fact]
        public void ExitwaitWaitsForEachNewWorker()
        {
            pool = new ThreadPool(game, 1);
            // Start and stop are repeated 100 times with a new 20 ms task each round; each task
            // must be recorded by the time the waiting Start returns, so the wait covers the
            // worker started in that round.
            for (int i = 1; i <= 100; i++)
            {
                pool.AddQueue(Task(i, 20));
                pool.Start(time, true);
                Assert.Contains(i, ran);
                pool.Stop();
            }
        }
    }
}
