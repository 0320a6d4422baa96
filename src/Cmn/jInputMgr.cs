/*
 * Samples gamepads, keyboard and mouse once per frame and keeps the previous and current snapshot
 * of each, so callers can detect edges: a press is up before and down now, and a release is the
 * reverse. Edge queries compare the two most recent Update calls. ShotVibration starts the motors
 * and stores a time in seconds, and Update counts that time down and turns the motors off when it
 * runs out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Cmn
{
    public class jInputMgr : Microsoft.Xna.Framework.GameComponent
    {
        #region GamePadState
        /// <summary>
        /// PreGPS holds the previous frame's state and GPS the current one, indexed 0 to 3 by
        /// player. Update replaces both each frame.
        /// </summary>
        public GamePadState[] PreGPS = new GamePadState[4]; // Pre
        public GamePadState[] GPS = new GamePadState[4];

        /// <summary>
        /// True only when the right trigger crosses 0.5 upward between frames: 0.3 then 0.7 gives
        /// true, while 0.7 then 0.9 gives false.
        /// </summary>
        public bool TriggersRightPress(PlayerIndex aPI)
        {
            if (PreGPS[(int)aPI].Triggers.Right < 0.5 &&
                 GPS[(int)aPI].Triggers.Right >= 0.5f)
                return true;
            return false;
        }

        public bool TriggersRightRelease(PlayerIndex aPI)
        {
            if (PreGPS[(int)aPI].Triggers.Right >= 0.5f &&
                 GPS[(int)aPI].Triggers.Right < 0.5)
                return true;
            return false;
        }

        public bool IsButtonPress(PlayerIndex aPI, Buttons aButton)
        {
            return IsButtonPress((int)aPI, aButton);
        }
        public bool IsButtonPress(int aPI, Buttons aButton)
        {
            // Out-of-range indices return false instead of throwing, so the any-pad overload can
            // loop over plain ints.
            if (aPI < 0 || 4 <= aPI)
            {
                return false;
            }
            if (PreGPS[aPI].IsButtonUp(aButton) &&
                 GPS[aPI].IsButtonDown(aButton))
                return true;
            return false;
        }

        /// <summary>
        /// True if any of the four pads pressed this button this frame, and it stops at the first
        /// pad that did.
        /// </summary>
        public bool IsButtonPress(Buttons aButton)
        {
            for (int i = 0; i < 4; i++)
            {
                if (IsButtonPress(i, aButton))
                    return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// There is no range check here, unlike the int overload of IsButtonPress.
        /// </summary>
        public bool IsButtonRelease(PlayerIndex aPI, Buttons aButton)
        {
            if (PreGPS[(int)aPI].IsButtonDown(aButton) &&
                 GPS[(int)aPI].IsButtonUp(aButton))
                return true;
            return false;
        }


        #region Keyboard
        public KeyboardState PreKeyS = new KeyboardState(); // Pre
        public KeyboardState KeyS = new KeyboardState();

        public bool IsKeyPress(Keys aKey)
        {
            if (PreKeyS.IsKeyUp(aKey) &&
                 KeyS.IsKeyDown(aKey))
                return true;
            return false;
        }
        #endregion

        #region Mouse
        public MouseState PreMouseS = new MouseState(); // Pre
        public MouseState MouseS = new MouseState();

        public bool IsMouseLeftButtonPress()
        {
            if (PreMouseS.LeftButton == ButtonState.Released &&
                 MouseS.LeftButton == ButtonState.Pressed)
                return true;
            return false;
        }
        public bool IsMouseRightButtonPress()
        {
            if (PreMouseS.RightButton == ButtonState.Released &&
                 MouseS.RightButton == ButtonState.Pressed)
                return true;
            return false;
        }

        public Vector2 GetMousePos()
        {
            return new Vector2(MouseS.X, MouseS.Y);
        }
        #endregion

        #region 震え
        /// <summary>
        /// ShotVibRemain holds the seconds of vibration left for each player. The flag marks motors
        /// still running so the stop call is made only once.
        /// </summary>
        public double[] ShotVibRemain = new double[4];
        public bool[] ShotVibRemainF = new bool[4];
        public void ShotVibration(PlayerIndex playerIndex,
            float leftMotor, float rightMotor, double aRemain)
        {
            GamePad.SetVibration(playerIndex, leftMotor, rightMotor);
            ShotVibRemain[(int)playerIndex] = aRemain;
            ShotVibRemainF[(int)playerIndex] = true;
        }
        #endregion

        public bool IsActive(PlayerIndex playerIndex)
        {
            return GPS[(int)playerIndex].IsConnected;
        }

        public jInputMgr(Game game)
            : base(game)
        {
            // The constructor registers the component itself, so callers should not add it to
            // Components again.
            game.Components.Add(this);

            // Components with lower UpdateOrder values are updated earlier.
            this.UpdateOrder = 0;
        }

        public override void Update(GameTime gameTime)
        {
            if (jC.TimeRuler != null)
            {
                jC.TimeRuler.BeginMark(9, "InputMgr", Color.BurlyWood);
            }

            for (int i = 0; i < 4; i++)
            {
                // The current state must become the previous one before the new read; reversing
                // these steps would leave both equal, and no edge would ever fire.
                PreGPS[i] = GPS[i];
                GPS[i] = GamePad.GetState((PlayerIndex)i);
            }

            PreKeyS = KeyS;
            KeyS = Keyboard.GetState();

            PreMouseS = MouseS;
            MouseS = Mouse.GetState();

            for (int i = 0; i < 4; i++)
            {
                // With 0.05 s remaining and 0.02 s frames, the value goes 0.03, 0.01, -0.01. On
                // the fourth frame the negative value sends control to the else branch, which
                // stops the motors.
                if (ShotVibRemain[i] >= 0)
                    ShotVibRemain[i] -= gameTime.ElapsedGameTime.TotalSeconds;
                else
                    if (ShotVibRemainF[i])
                    {
                        ShotVibRemainF[i] = false;
                        GamePad.SetVibration((PlayerIndex)i, 0, 0);
                    }
            }

            if (jC.TimeRuler != null)
            {
                jC.TimeRuler.EndMark(9, "InputMgr");
            }
        }
    }
}
