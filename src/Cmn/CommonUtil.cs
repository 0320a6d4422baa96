/*
 * Holds game-wide shared state and small helpers in one static class. Init builds the input,
 * debug-text, optional frame-timing and font-overlay objects and stores them in static fields that
 * other code reads, so those fields stay null until Init runs. Extension methods draw floats and
 * ranged values from Random. Pure functions convert between RGB Color values and YUV, HLS and HSV
 * components, with hue in degrees from 0 up to 360, the other components as fractions 0 to 1, and
 * channels 0 to 255.
 */
namespace Cmn
{
    using System;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using DebugSample;

    //------------------------------------------------------------------------
    // 共通定義
    //------------------------------------------------------------------------
    public static class jC
	{
        // ゼロ判定用定数
		public const float Epsilon = 0.0001f;

        // 入力
        public static jInputMgr InputMgr;

        // ゲームタイム
        public static GameTime GTime;

        // FPS表示
        public static TimeRuler TimeRuler;
        public static FpsCounter FpsCounter;

        // デバッグ表示
        public static DebugSample.DebugManager DebugMgr;

        // フォント重ね描き
        public static jFontDrawMgr FontDMgr;


        static public float NextF(this Random random)
        {
            return (float)random.NextDouble();
        }
        static public float Range(this Random random, float min, float max)
        {
            // Scales NextDouble's [0,1) onto [min,max); e.g. Range(2f,4f) with NextDouble 0.25
            // gives 0.25*2+2 = 2.5.
            return (float)random.NextDouble() * (max-min) + min;
        }
        static public int Range(this Random random, int min, int max)
        {
            // The cast truncates, so with a non-negative min the result runs from min to max-1:
            // Range(0,10) with NextDouble 0.99 gives (int)9.9 = 9, and max itself never comes
            // back.
            return (int)(random.NextDouble() * (max-min) + min);
        }

        /// <summary>
        /// One shared generator, seeded from the tick count so each run gets a different sequence.
        /// </summary>
        static public Random Rand = new Random(Environment.TickCount);

		//------------------------------------------------------------
        // 初期化（基本システム）
        // aTimeRuler(FPSなどフレームレートのチェック用表示を有効にするかどうか)
		//------------------------------------------------------------
        static public void Init(Microsoft.Xna.Framework.Game aGame, bool aTimeRulerF, GraphicsDeviceManager aGDMgr)
		{
            // Input, debug text and the font overlay are always created; the timing overlays only
            // when aTimeRulerF is true, so TimeRuler and FpsCounter stay null otherwise.
            // jFontDrawMgr registers itself with the game's components in its own constructor.
            InputMgr = new jInputMgr(aGame);

            // デバッグ文字表示
            DebugMgr = new DebugSample.DebugManager(aGame);
            aGame.Components.Add(DebugMgr);
            // Higher DrawOrder draws later, so debug text at 160 lands above the timing overlay at
            // 150 and the font overlay at 90.
            DebugMgr.DrawOrder = 160;

            if(aTimeRulerF){
                // FPS表示
                TimeRuler = new DebugSample.TimeRuler(aGame);
                aGame.Components.Add(TimeRuler);
                TimeRuler.DrawOrder = 150;
                FpsCounter = new FpsCounter(aGame);
                aGame.Components.Add(FpsCounter);
                FpsCounter.DrawOrder = 150;
            }

            // フォント描画マネージャ
            FontDMgr =  new jFontDrawMgr(aGame);
		}



        /// <summary>
        /// Returns one BT.601 component on the 0–255 channel scale: paramtype 0 luma Y, 1 blue
        /// difference U, 2 red difference V, anything else 0. E.g. pure red (255,0,0) gives Y 76.2,
        /// U −43.1, V 127.5.
        /// </summary>
        static public float getYUVfromColor( Color color, int paramtype )
        {
			float value = 0.0f;
			switch ( paramtype ) {
                case 0:
                    value = 0.299f*color.R +  0.587f*color.G + 0.114f*color.B;
                    break;
                case 1:
                    value = -0.169f * color.R - 0.331f * color.G + 0.5f * color.B;
                    break;
                case 2:
                    value = 0.5f * color.R - 0.419f * color.G - 0.081f * color.B;
                    break;
			}

			return value;
		}



        /// <summary>
		/// RGB値をHLSカラーモデルの値に変換
		/// </summary>
		/// <param name="color">RGB値</param>
		/// <param name="paramtype">(0:Hue, 1:Sat, 2:Lum)</param>
		/// <returns>変換値</returns>
		static public float getHLSfromColor( Color color, int paramtype )
		{
			int nMax = Math.Max( Math.Max( color.R, color.G ), color.B );
			int nMin = Math.Min( Math.Min( color.R, color.G ), color.B );
			float fHue, fSat;
			float fLum = ( nMax + nMin ) / 2.0f / 255.0f;

			// Equal max and min is a grey: hue and saturation are 0, which also keeps the
			// divisions by fDelta from dividing by zero.
			if( nMax == nMin )
			{
				fHue = 0.0f;
				fSat = 0.0f;
			}
			else
			{
				float fDelta = nMax - nMin;

				// The spread is divided by max+min for darker colours and by the room left up to
				// 2*255 for lighter ones; e.g. (200,100,50) has lightness 0.49 and fDelta 150, so
				// 150/250 = 0.6.
				if( fLum <= 0.5 )
				{
					fSat = fDelta / ( nMax + nMin );
				}
				else
				{
					fSat = fDelta / ( 2 * 255 - nMax - nMin );
				}
				float fRD = ( nMax - color.R ) / fDelta;
				float fGD = ( nMax - color.G ) / fDelta;
				float fBD = ( nMax - color.B ) / fDelta;

				// The largest channel picks the sector centre (red 0, green 120, blue 240) and the
				// other two shift it by up to 60 degrees; e.g. (200,100,50) gives fBD 1, fGD
				// 0.667, hue 60*0.333 = 20. Ties go to red, then green.
				if( nMax == color.R )	{ fHue = 60.0f * ( fBD - fGD); }
				else if( nMax == color.G ) { fHue = 60.0f * ( 2 + fRD - fBD); }
				else/* nMax == color.B */{ fHue = 60.0f * ( 4 + fGD - fRD ); }

				// Red-max colours with blue above green come out negative and wrap; e.g.
				// (255,0,128) gives −30.1, stored as 329.9.
				if( fHue < 0.0f ) { fHue += 360.0f; }
			}

			float value = 0.0f;
			switch ( paramtype ) {
                case 0:
                    value = fHue;
                    break;
                case 1:
                    value = fSat;
                    break;
                case 2:
                    value = fLum;
                    break;
			}
			
			return value;
		}

		/// <summary>
		/// RGB値をHSVカラーモデルの値に変換
		/// </summary>
		/// <param name="color">RGB値</param>
		/// <param name="paramtype">(0:Hue, 1:Sat, 2:Value)</param>
		/// <returns>変換値</returns>
		static public float getHSVfromColor( Color color, int paramtype )
		{
			int nMax = Math.Max( Math.Max( color.R, color.G ), color.B );
			int nMin = Math.Min( Math.Min( color.R, color.G ), color.B );
			float fHue, fSat;
			// Value is the largest channel over 255 and saturation the spread over that maximum,
			// so (128,64,0) gives value 0.502, saturation 1 and hue 30.
			float fVal = nMax / 255.0f;
			float fDelta = nMax - nMin;
			// Black (nMax 0) and greys get hue and saturation 0, avoiding division by zero.
			if( nMax == 0 || fDelta == 0.0f )
			{
				fHue = 0.0f;
				fSat = 0.0f;
			}
			else
			{
				fSat = fDelta / nMax;
				float fRD = ( nMax - color.R ) / fDelta;
				float fGD = ( nMax - color.G ) / fDelta;
				float fBD = ( nMax - color.B ) / fDelta;

				if( nMax == color.R )	{ fHue = 60.0f * ( fBD - fGD); }
				else if( nMax == color.G ) { fHue = 60.0f * ( 2 + fRD - fBD); }
				else/* nMax == color.B */{ fHue = 60.0f * ( 4 + fGD - fRD ); }

				if( fHue < 0.0f ) { fHue += 360.0f; }
			}

			float value = 0.0f;
			switch ( paramtype ) {
                case 0:
                    value = fHue;
                    break;
                case 1:
                    value = fSat;
                    break;
                case 2:
                    value = fVal;
                    break;
			}
			return value;
		}
		/// <summary>
		/// Gives one channel 0..255 from a hue already shifted for that channel: rising from min to
		/// max over 0..60, holding max to 180, falling over 180..240, then holding min. E.g. max 1,
		/// min 0, h 30 gives round(127.5) = 128.
		/// </summary>
		public static int calcRGBForHLS( float max, float min, float h )
		{
			int no;
			if( h < 60.0f )
			{
				no = (int)Math.Round( ( min + ( max - min ) * h / 60.0f ) * 255.0f );
			}
			else if( h < 180.0f )
			{
				no = (int)Math.Round( max * 255.0f );
			}
			else if( h < 240.0f )
			{
				no = (int)Math.Round( ( min + ( max - min ) * ( 240.0f - h ) / 60.0f ) * 255.0f );
			}
			else
			{
				no = (int)Math.Round( min * 255.0f );
			}
			return no;
		}

		/// <summary>
		/// HLSカラーモデルの値からRGB値に変換
		/// </summary>
		/// <param name="Hue">色相</param>
		/// <param name="Saturation">彩度</param>
		/// <param name="Luminance">輝度</param>
		/// <returns>RGB値</returns>
		static public Color getRGBColorFromHLS( float Hue, float Saturation, float Luminance )
		{
			float max;
			// max and min are the largest and smallest channel fractions; lightness 0.5 and
			// saturation 1 give max 1, min 0.
			if( Luminance <= 0.5f )
			{
				max = Luminance * ( 1.0f + Saturation );
			}
			else
			{
				max = Luminance * ( 1.0f - Saturation ) + Saturation;
			}
			float min = 2.0f * Luminance - max;
			int R = 0, G = 0, B = 0;
			if( Saturation == 0.0f )
			{
				R = (int)Math.Round( Luminance * 255.0f );
				G = (int)Math.Round( Luminance * 255.0f );
				B = (int)Math.Round( Luminance * 255.0f );
			}
			else
			{
				// Red, green and blue read the same curve at hue+120, hue and hue−120, each
				// wrapped into 0..360; hue 0, lightness 0.5, saturation 1 puts red at 120 (255),
				// green at 0 (0), blue at 240 (0).
				float h = Hue + 120.0f;
				if( h >= 360.0f ) { h -= 360.0f; }
				R = calcRGBForHLS( max, min, h );

				h = Hue;
				G = calcRGBForHLS( max, min, h );

				h = Hue - 120;
				if( h < 0.0f ) { h += 360.0f; }
				B = calcRGBForHLS( max, min, h );
			}
			return new Color( (byte)R, (byte)G, (byte)B, (byte)255 );
		}

		/// <summary>
		/// HSVカラーモデルの値からRGB値に変換
		/// </summary>
		/// <param name="Hue">色相</param>
		/// <param name="Saturation">彩度</param>
		/// <param name="Value">明度</param>
		/// <returns>RGB値</returns>
		static public Color getRGBColorFromHSV( float Hue, float Saturation, float Value )
		{
			int R = 0, G = 0, B = 0;
			if( Saturation == 0.0f )
			{
				R = (int)Math.Round( Value * 255.0f );
				G = (int)Math.Round( Value * 255.0f );
				B = (int)Math.Round( Value * 255.0f );
			}
			else
			{
				// The hue splits into a 60-degree sector i and a fraction f; m is the lowest
				// channel, i1 falls and i2 rises across the sector. Hue 90, S 1, V 1 gives i 1, f
				// 0.5, i1 = i2 = 0.5, so case 1 yields (128,255,0).
				float hTmp = Hue / 60.0f;
				int i = (int)Math.Floor( hTmp );
				float f = hTmp - i;
				float m = Value * ( 1.0f - Saturation );
				float i1 = Value * ( 1.0f - Saturation * f );
				float i2 = Value * ( 1.0f - Saturation * ( 1.0f - f ) );

				// Hue must lie in 0 up to but not including 360 so i lands in 0..5; any other
				// sector leaves all channels at 0.
				switch( i )
				{
					case 0:
						R = (int)Math.Round( Value * 255.0f );
						G = (int)Math.Round( i2 * 255.0f );
						B = (int)Math.Round( m * 255.0f );
						break;
					case 1:
						R = (int)Math.Round( i1 * 255.0f );
						G = (int)Math.Round( Value * 255.0f );
						B = (int)Math.Round( m * 255.0f );
						break;
					case 2:
						R = (int)Math.Round( m * 255.0f );
						G = (int)Math.Round( Value * 255.0f );
						B = (int)Math.Round( i2 * 255.0f );
						break;
					case 3:
						R = (int)Math.Round( m * 255.0f );
						G = (int)Math.Round( i1 * 255.0f );
						B = (int)Math.Round( Value * 255.0f );
						break;
					case 4:
						R = (int)Math.Round( i2 * 255.0f );
						G = (int)Math.Round( m * 255.0f );
						B = (int)Math.Round( Value * 255.0f );
						break;
					case 5:
						R = (int)Math.Round( Value * 255.0f );
						G = (int)Math.Round( m * 255.0f );
						B = (int)Math.Round( i1 * 255.0f );
						break;
					default:
						break;
				}
			}
			return new Color( (byte)R, (byte)G, (byte)B, (byte)255 );
		}



	}

}
