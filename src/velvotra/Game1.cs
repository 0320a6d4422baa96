using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Cmn;

namespace velvotra
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public const int KesiCntMax = 1200;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        public Texture2D MainTex;
        public Color[] Pixels;
        public float[] PixelsMotoHue;

        public Rectangle DestRect;

        public Effect Efx;

        public int KoumokuID;

        public float aColSyuuki;

        public static int NeuronAryW = 213;
        public static int NeuronAryH = 120;
        public static int NANumMax = 5;
        public static double WaitCnt = 16.6666;
        public static int BunkatuNum = 3;
        public static Random Rand1 = new Random(0);
        public static Random Rand2 = new Random(1);
        public static Random Rand3 = new Random(2);

        public float Fps = 60;

        MediaLibrary sampleMediaLibrary;
        ICollection<MediaSource> mediaSources;
        public Song bgm;

        public jNeuron[,,] NeuronAry = new jNeuron[NeuronAryW, NeuronAryH, NANumMax];

        public int KoumokuMax = 10;

        public int KesiCnt = KesiCntMax;
        
        public float aColSyuukiAdd = 1;

        public void RandPlay()
        {
            if (sampleMediaLibrary == null) return;
            bool NoPlayF = true;
            if (sampleMediaLibrary.Albums.Count >= 1)
            {
                int AlbumNum = jC.Rand.Next(0, sampleMediaLibrary.Albums.Count);
                if (sampleMediaLibrary.Albums[AlbumNum].Songs.Count >= 1
                    && jC.Rand.Next() % 10 != 0)
                {
                    int Num = jC.Rand.Next(0, sampleMediaLibrary.Albums[AlbumNum].Songs.Count);
                    MediaPlayer.Play(sampleMediaLibrary.Albums[AlbumNum].Songs[Num]);
                    NoPlayF = false;
                }
            }
            if (NoPlayF)
            {
                MediaPlayer.Play(bgm);
            }
        }

        public bool[] EndF = new bool[4];


        public int BackW = 768;
        public int BackH = 432;
        public Color aCol = new Color();

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            graphics.PreferredBackBufferWidth = BackW;
            graphics.PreferredBackBufferHeight = BackH;

            graphics.SynchronizeWithVerticalRetrace = true;

            IsFixedTimeStep = false;
            WaitCnt = 1.0 / Fps * 1000.0;

            jC.Init(this, false, graphics);

            TPool = new ThreadPool(this,4);
        }

        protected override void Dispose(bool disposing)
        {
            DisposeF = true;
            TPool.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }


        public ThreadPool TPool;
        public bool DisposeF = false;
        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            for (int a = 0; a < NANumMax; a++)
            {
                for (int x = 0; x < NeuronAry.GetLength(0); x++)
                {
                    for (int y = 0; y < NeuronAry.GetLength(1); y++)
                    {
                        NeuronAry[x, y, a] = new jNeuron();
                    }
                }
            }

            MainTex = new Texture2D(GraphicsDevice, NeuronAryW, NeuronAryH);

            Pixels = new Color[NeuronAryW * NeuronAryH];
            PixelsMotoHue = new float[NeuronAryW * NeuronAryH];

            DestRect = new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);


            // MediaPlayer Init
            mediaSources = MediaSource.GetAvailableMediaSources();
            foreach (var msource in mediaSources)
            {
                if (msource.MediaSourceType == MediaSourceType.LocalDevice)
                {
                    sampleMediaLibrary = new MediaLibrary(msource);
                }
            }
            MediaPlayer.Stop();
            MediaPlayer.IsShuffled = true;
            MediaPlayer.IsRepeating = false;
            MediaPlayer.Volume = 0.2f;

            bgm = Content.Load<Song>("BGM/AUOTorneLixMusic");
            if (MediaPlayer.State == MediaState.Stopped)
            {
                RandPlay();
            }

            Reset();
            TPool.AddQueue(Bunkatu1);
            TPool.AddQueue(Bunkatu2);
            TPool.AddQueue(Bunkatu3);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        public void UpdateNeuron(int x,int z, int NANum)
        {
            bool[,] aKado = new bool[3,3]{{true,true,true},
                                        {true,false,true},
                                        {true,true,true}};


            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dz = -1; dz <= 1; dz++)
                {
                    if (aKado[dz + 1, dx + 1])
                    {
                        int UpX = (x + dx + NeuronAry.GetLength(0)) % NeuronAry.GetLength(0);
                        int UpZ = (z + dz + NeuronAry.GetLength(1)) % NeuronAry.GetLength(1);

                        lock (NeuronAry[UpX, UpZ, NANum])
                            NeuronAry[UpX, UpZ, NANum].Yoyaku += jNeuron.HakkaTame;
                    }
                }
            }

            for (int dx = -2; dx <= 2; dx++)
            {
                for (int dz = -2; dz <= 2; dz++)
                {
                    if (dx < -1 || 1 < dx ||
                        dz < -1 || 1 < dz)
                    {
                        int UpX = (x + dx + NeuronAry.GetLength(0)) % NeuronAry.GetLength(0);
                        int UpZ = (z + dz + NeuronAry.GetLength(1)) % NeuronAry.GetLength(1);

                        lock (NeuronAry[UpX, UpZ,NANum])
                            NeuronAry[UpX, UpZ,NANum].Yoyaku -= jNeuron.HakkaYokusei;
                    }
                }
            }
        }

        public void Reset()
        {
            jNeuron.More = 0.1f;
            jNeuron.HakkaTame = 0.5f;
            jNeuron.HakkaYokusei = 0.1f;
            jNeuron.NoisePow = 0.2f;
            jNeuron.HakkaCntMax = 10;
            aColSyuukiAdd = 1;
            Fps = 60;
            WaitCnt = 1.0 / Fps * 1000.0;
        }

        public bool IsTrialMode()
        {
            return false;
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            if (jC.TimeRuler != null)
            {
                jC.TimeRuler.StartFrame();
                jC.TimeRuler.BeginMark(0, "Update", Color.Blue);
            }

            jC.GTime = gameTime;

            float Add = 0.01f;
            if (jC.Rand.Next() % KesiCntMax == 0 &&
                MediaPlayer.State == MediaState.Stopped)
            {
                RandPlay();
            }
            KesiCnt--;
            if (KesiCnt < 0) KesiCnt = 0;

            // * action
            if (jC.InputMgr.IsButtonPress(Buttons.DPadDown) ||
                jC.InputMgr.IsButtonPress(Buttons.LeftThumbstickDown) ||
                jC.InputMgr.IsKeyPress(Keys.Down))
            {
                KesiCnt = KesiCntMax;
                KoumokuID++;
                KoumokuID %= KoumokuMax;
            }
            else
            if (jC.InputMgr.IsButtonPress(Buttons.DPadUp) ||
                jC.InputMgr.IsButtonPress(Buttons.LeftThumbstickUp) ||
                jC.InputMgr.IsKeyPress(Keys.Up))
            {
                KesiCnt = KesiCntMax;
                KoumokuID--;
                KoumokuID = (KoumokuID + KoumokuMax) % KoumokuMax;
            }

            for (int a = 0; a < 4; a++)
            {
                //* left
                if (jC.InputMgr.GPS[a].ThumbSticks.Left.X < -0.5f ||
                   jC.InputMgr.GPS[a].DPad.Left == ButtonState.Pressed ||
                   jC.InputMgr.KeyS.IsKeyDown(Keys.Left))
                {
                    KesiCnt = KesiCntMax;
                    switch (KoumokuID)
                    {
                        case 0:
                            if (IsTrialMode())
                            {
                                foreach (SignedInGamer sIG in SignedInGamer.SignedInGamers)
                                {
                                    if (sIG.Privileges.AllowPurchaseContent)
                                        if (a == (int)sIG.PlayerIndex)
                                            if (!Guide.IsVisible)
                                                Guide.ShowMarketplace(sIG.PlayerIndex);
                                }
                                break;
                            }
                            jNeuron.More -= Add;
                            break;
                        case 1:
                            jNeuron.HakkaTame -= Add;
                            break;
                        case 2:
                            jNeuron.HakkaYokusei -= Add;
                            break;
                        case 3:
                            jNeuron.NoisePow -= Add;
                            break;
                        case 4:
                            jNeuron.HakkaCntMax--;
                            break;
                        case 5:
                            aColSyuukiAdd--;
                            break;
                        case 6:
                            if (IsTrialMode())
                            {
                                foreach (SignedInGamer sIG in SignedInGamer.SignedInGamers)
                                {
                                    if (sIG.Privileges.AllowPurchaseContent)
                                        if (a == (int)sIG.PlayerIndex)
                                            if (!Guide.IsVisible)
                                                Guide.ShowMarketplace(sIG.PlayerIndex);
                                }
                                break;
                            }
                            Fps--;
                            if (Fps < 1) Fps = 1;
                            WaitCnt = 1.0 / Fps * 1000.0;
                            break;
                        case 7:
                            KesiCnt = 0;
                            break;
                        case 8:
                            Reset();
                            break;
                        case 9:
                            // * action
                            if (jC.InputMgr.IsKeyPress(Keys.Left))
                            {
#if XBOX
#else
                                if (graphics.IsFullScreen)
                                {
                                    graphics.PreferredBackBufferWidth = BackW;
                                    graphics.PreferredBackBufferHeight = BackH;
                                }
                                else
                                {
                                    graphics.PreferredBackBufferWidth = graphics.GraphicsDevice.DisplayMode.Width;
                                    graphics.PreferredBackBufferHeight = graphics.GraphicsDevice.DisplayMode.Height;
                                }
                                graphics.ToggleFullScreen();
#endif
                            }
                            break;
                    }
                    break;
                }
                else
                //* Right
                if (jC.InputMgr.GPS[a].ThumbSticks.Left.X > 0.5f ||
                    jC.InputMgr.GPS[a].DPad.Right == ButtonState.Pressed ||
                    jC.InputMgr.KeyS.IsKeyDown(Keys.Right))
                {
                    KesiCnt = KesiCntMax;
                    switch (KoumokuID)
                    {
                        case 0:
                            if (IsTrialMode())
                            {
                                foreach (SignedInGamer sIG in SignedInGamer.SignedInGamers)
                                {
                                    if (sIG.Privileges.AllowPurchaseContent)
                                        if (a == (int)sIG.PlayerIndex)
                                            if (!Guide.IsVisible)
                                                Guide.ShowMarketplace(sIG.PlayerIndex);
                                }
                                break;
                            }
                            jNeuron.More += Add;
                            break;
                        case 1:
                            jNeuron.HakkaTame += Add;
                            break;
                        case 2:
                            jNeuron.HakkaYokusei += Add;
                            break;
                        case 3:
                            jNeuron.NoisePow += Add;
                            break;
                        case 4:
                            jNeuron.HakkaCntMax++;
                            break;
                        case 5:
                            aColSyuukiAdd++;
                            break;
                        case 6:
                            if (IsTrialMode())
                            {
                                foreach (SignedInGamer sIG in SignedInGamer.SignedInGamers)
                                {
                                    if (sIG.Privileges.AllowPurchaseContent)
                                        if (a == (int)sIG.PlayerIndex)
                                            if (!Guide.IsVisible)
                                                Guide.ShowMarketplace(sIG.PlayerIndex);
                                }
                                break;
                            }
                            Fps++;
                            WaitCnt = 1.0 / Fps * 1000.0;
                            break;
                        case 7:
                            KesiCnt = 0;
                            break;
                        case 8:
                            Reset();
                            break;
                        case 9:
                            // * action
                            if (jC.InputMgr.IsKeyPress(Keys.Right))
                            {
#if XBOX
#else
                                if (graphics.IsFullScreen)
                                {
                                    graphics.PreferredBackBufferWidth = BackW;
                                    graphics.PreferredBackBufferHeight = BackH;
                                }
                                else
                                {
                                    graphics.PreferredBackBufferWidth = graphics.GraphicsDevice.DisplayMode.Width;
                                    graphics.PreferredBackBufferHeight = graphics.GraphicsDevice.DisplayMode.Height;
                                }
                                graphics.ToggleFullScreen();
#endif
                            }
                            break;
                    }
                    break;
                }
            }

            TPool.Update(gameTime);

            for (int x = 0; x < NeuronAry.GetLength(0); x++)
            {
                for (int y = 0; y < NeuronAry.GetLength(1); y++)
                {
                    NeuronAry[x, y, 4].YoyakuAdd();
                }
            }

            base.Update(gameTime);

            if (jC.TimeRuler != null)
                jC.TimeRuler.EndMark(0, "Update");
        }

        public void Bunkatu1(GameTime gametime)
        {
            double BeforeTime1;
            double UpdateTime1;

            BeforeTime1 = jC.GTime.TotalGameTime.TotalMilliseconds;
            UpdateTime1 = jC.GTime.TotalGameTime.TotalMilliseconds;

            while (!DisposeF)
            {
                UpdateTime1 = jC.GTime.TotalGameTime.TotalMilliseconds;
                if (UpdateTime1 - BeforeTime1 > WaitCnt)
                {
                    BeforeTime1 = UpdateTime1;

                    aColSyuuki += aColSyuukiAdd;
                    if (aColSyuuki > 360) aColSyuuki -= 360;
                    else if (aColSyuuki < 0) aColSyuuki += 360;

                    for (int x = 0; x < NeuronAry.GetLength(0); x++)
                    {
                        for (int z = 0; z < NeuronAry.GetLength(1) / BunkatuNum; z++)
                        {
                            NeuronAry[x, z, 4].Update(aColSyuuki, Rand1);
                            if (NeuronAry[x, z, 4].HakkaF)
                            {
                                UpdateNeuron(x, z, 4);
                            }
                        }
                    }
                    EndF[0] = true;
                }
            }
        }
        public void Bunkatu2(GameTime gametime)
        {
            double BeforeTime1;
            double UpdateTime1;

            BeforeTime1 = jC.GTime.TotalGameTime.TotalMilliseconds;
            UpdateTime1 = jC.GTime.TotalGameTime.TotalMilliseconds;

            while (!DisposeF)
            {
                UpdateTime1 = jC.GTime.TotalGameTime.TotalMilliseconds;
                if (UpdateTime1 - BeforeTime1 > WaitCnt)
                {
                    BeforeTime1 = UpdateTime1;

                    for (int x = 0; x < NeuronAry.GetLength(0); x++)
                    {
                        for (int z = NeuronAry.GetLength(1) / BunkatuNum; z < NeuronAry.GetLength(1) / BunkatuNum * 2; z++)
                        {
                            NeuronAry[x, z, 4].Update(aColSyuuki, Rand2);
                            if (NeuronAry[x, z, 4].HakkaF)
                            {
                                UpdateNeuron(x, z, 4);
                            }

                        }
                    }
                    EndF[1] = true;
                }
            }
        }
        public void Bunkatu3(GameTime gametime)
        {
            double BeforeTime1;
            double UpdateTime1;

            BeforeTime1 = jC.GTime.TotalGameTime.TotalMilliseconds;
            UpdateTime1 = jC.GTime.TotalGameTime.TotalMilliseconds;

            while (!DisposeF)
            {
                UpdateTime1 = jC.GTime.TotalGameTime.TotalMilliseconds;
                if (UpdateTime1 - BeforeTime1 > WaitCnt)
                {
                    BeforeTime1 = UpdateTime1;

                    for (int x = 0; x < NeuronAry.GetLength(0); x++)
                    {
                        for (int z = NeuronAry.GetLength(1) / BunkatuNum*2; z < NeuronAry.GetLength(1)/BunkatuNum*3; z++)
                        {
                            NeuronAry[x, z, 4].Update(aColSyuuki, Rand3);
                            if (NeuronAry[x, z, 4].HakkaF)
                            {
                                UpdateNeuron(x, z, 4);
                            }
                        }
                    }
                    EndF[2] = true;
                }
            }
        }
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            if (jC.TimeRuler != null)
                jC.TimeRuler.BeginMark(1, "Draw", Color.Yellow);

            for (int a = 0; a < 4; a++)
            {
                EndF[a] = false;
            }

            GraphicsDevice.Clear(Color.CornflowerBlue);

            if (KesiCnt > 0)
            {
                StringBuilder aStr = new StringBuilder(100);
                aStr.AppendFormat("Art of Feedback Circuit \nUse Direction Only\n");
                if (KoumokuID == 0) aStr.AppendFormat(">"); else aStr.AppendFormat(" ");
                if (IsTrialMode())
                {
                    aStr.AppendFormat("Buy Unlock ");
                }
                aStr.AppendFormat("Leak {0}\n", jNeuron.More.ToString("0.00"));

                if (KoumokuID == 1) aStr.AppendFormat(">"); else aStr.AppendFormat(" ");
                aStr.AppendFormat("Ignition Power {0}\n", jNeuron.HakkaTame.ToString("0.00"));
                if (KoumokuID == 2) aStr.AppendFormat(">"); else aStr.AppendFormat(" ");
                aStr.AppendFormat("Ignition Restraint {0}\n", jNeuron.HakkaYokusei.ToString("0.00"));
                if (KoumokuID == 3) aStr.AppendFormat(">"); else aStr.AppendFormat(" ");
                aStr.AppendFormat("Noise Power {0}\n", jNeuron.NoisePow.ToString("0.00"));

                if (KoumokuID == 4) aStr.AppendFormat(">"); else aStr.AppendFormat(" ");
                aStr.AppendFormat("Ignition Frame {0}\n", (int)jNeuron.HakkaCntMax);
                if (KoumokuID == 5) aStr.AppendFormat(">"); else aStr.AppendFormat(" ");
                aStr.AppendFormat("Rainbow Power {0}\n", aColSyuukiAdd.ToString("0.0"));
                if (KoumokuID == 6) aStr.AppendFormat(">"); else aStr.AppendFormat(" ");
                if (IsTrialMode())
                {
                    aStr.AppendFormat("Buy Unlock ");
                }
                aStr.AppendFormat("FPS {0}\n", Fps);

                if (KoumokuID == 7) aStr.AppendFormat(">"); else aStr.AppendFormat(" ");
                aStr.AppendFormat("Hide Menu\n");

                if (KoumokuID == 8) aStr.AppendFormat(">"); else aStr.AppendFormat(" ");
                aStr.AppendFormat("Reset      By TorneLix\n");

                if (KoumokuID == 9) aStr.AppendFormat(">"); else aStr.AppendFormat(" ");
                aStr.AppendFormat("ToggleFullScreen");

                jC.FontDMgr.Add(new jFontBuf(jC.FontDMgr.UmeFont, aStr.ToString(), Vector2.Zero,
                    Color.White, 1));
            }

            if (jC.TimeRuler != null)
                jC.TimeRuler.BeginMark(2, "Tex", Color.Yellow);


            for (int x = 0; x < NeuronAryW; x++)
            {
                for (int y = 0; y < NeuronAryH; y++)
                {
                    this.Pixels[x + y * NeuronAryW] = NeuronAry[x, y, 4].Col;
                }
            }

            if (jC.TimeRuler != null)
                jC.TimeRuler.EndMark(2, "Tex");

            GraphicsDevice.Textures[0] = null;
            MainTex.SetData(Pixels);

            DestRect = new Rectangle(0, 0, 
                GraphicsDevice.Viewport.Width,
                GraphicsDevice.Viewport.Height);

            spriteBatch.Begin(SpriteSortMode.Immediate,
                BlendState.AlphaBlend,
                SamplerState.PointClamp,
                DepthStencilState.Default, RasterizerState.CullNone);

            spriteBatch.Draw(MainTex, DestRect, Color.White);
            spriteBatch.End();

            base.Draw(gameTime);

            if (jC.TimeRuler != null)
                jC.TimeRuler.EndMark(1, "Draw");
        }
    }
}
