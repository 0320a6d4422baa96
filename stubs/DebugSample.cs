/*
 * Stand-in for the DebugSample debug overlay namespace, which can't be had here: only the members
 * that Cmn calls, written from their callers. Layout places rectangles inside a client area;
 * DebugManager is an empty drawable component; TimeRuler draws one bar per mark index as long as
 * its share of a 60 Hz frame; FpsCounter shows the frames drawn each second in the window title.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DebugSample
{
    public enum Alignment
    {
        None,
        Center,
    }

    public class Layout
    {
        // 配置先の領域（最初はビューポート全体）
        public Rectangle ClientArea;

        public Layout(Viewport viewport)
        {
            ClientArea = viewport.Bounds;
        }

        // 領域をClientArea内に配置する。余白はClientAreaの大きさに対する割合で、収まるときだけ守る
        public Rectangle Place(Rectangle region, float horizontalMargin, float verticalMargin, Alignment alignment)
        {
            if (alignment == Alignment.Center)
            {
                region.X = ClientArea.X + (ClientArea.Width - region.Width) / 2;
                region.Y = ClientArea.Y + (ClientArea.Height - region.Height) / 2;
            }
            int marginX = (int)(ClientArea.Width * horizontalMargin);
            int marginY = (int)(ClientArea.Height * verticalMargin);
            if (region.Width <= ClientArea.Width - marginX * 2)
                region.X = MathHelper.Clamp(region.X, ClientArea.Left + marginX, ClientArea.Right - marginX - region.Width);
            if (region.Height <= ClientArea.Height - marginY * 2)
                region.Y = MathHelper.Clamp(region.Y, ClientArea.Top + marginY, ClientArea.Bottom - marginY - region.Height);
            return region;
        }

        public Vector2 Place(Vector2 size, float horizontalMargin, float verticalMargin, Alignment alignment)
        {
            Rectangle region = Place(new Rectangle(0, 0, (int)size.X, (int)size.Y), horizontalMargin, verticalMargin, alignment);
            return new Vector2(region.X, region.Y);
        }
    }

    /// <summary>
    /// An empty component in this stub, whereas the sample's DebugManager loads the debug font,
    /// SpriteBatch and white texture that the other overlays draw with.
    /// </summary>
    public class DebugManager : DrawableGameComponent
    {
        public DebugManager(Game game) : base(game)
        {
        }
    }

    public class TimeRuler : DrawableGameComponent
    {
        class Bar
        {
            public Color Color;
            public double Begin, Time, LastTime;
        }

        SortedDictionary<int, Bar> bars = new SortedDictionary<int, Bar>();
        Stopwatch watch = Stopwatch.StartNew();
        SpriteBatch spriteBatch;
        Texture2D whiteTexture;

        public TimeRuler(Game game) : base(game)
        {
        }

        // 前のフレームの計測を表示用に残して、新しいフレームを始める
        public void StartFrame()
        {
            foreach (Bar bar in bars.Values)
            {
                bar.LastTime = bar.Time;
                bar.Time = 0;
            }
        }

        public void BeginMark(int index, string name, Color color)
        {
            Bar bar;
            if (!bars.TryGetValue(index, out bar))
                bars[index] = bar = new Bar();
            bar.Color = color;
            bar.Begin = watch.Elapsed.TotalMilliseconds;
        }

        public void EndMark(int index, string name)
        {
            Bar bar;
            if (bars.TryGetValue(index, out bar))
                bar.Time += watch.Elapsed.TotalMilliseconds - bar.Begin;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            whiteTexture = new Texture2D(GraphicsDevice, 1, 1);
            whiteTexture.SetData(new[] { Color.White });
        }

        public override void Draw(GameTime gameTime)
        {
            Rectangle area = GraphicsDevice.Viewport.Bounds;
            int y = area.Bottom - 8 * (bars.Count + 1);
            spriteBatch.Begin();
            foreach (Bar bar in bars.Values)
            {
                int width = (int)(area.Width * 0.8 * bar.LastTime / (1000.0 / 60.0));
                spriteBatch.Draw(whiteTexture, new Rectangle(area.X + area.Width / 10, y, width, 6), bar.Color);
                y += 8;
            }
            spriteBatch.End();
        }
    }

    /// <summary>
    /// This stub writes the count to the window title, whereas the sample's FpsCounter draws it as
    /// text on screen.
    /// </summary>
    public class FpsCounter : DrawableGameComponent
    {
        int frames;
        double elapsed;

        public FpsCounter(Game game) : base(game)
        {
        }

        public override void Draw(GameTime gameTime)
        {
            frames++;
            elapsed += gameTime.ElapsedGameTime.TotalSeconds;
            if (elapsed >= 1)
            {
                Game.Window.Title = "FPS: " + frames;
                frames = 0;
                elapsed -= 1;
            }
        }
    }
}
