using System;
using Microsoft.Xna.Framework;

using Cmn;

namespace velvotra
{
    /// <summary>
    /// One neuron of the field: it gathers noise and its neighbours' queued input, leaks, and
    /// fires when its potential reaches the threshold, then stays lit for HakkaCntMax steps.
    /// </summary>
    public class jNeuron
    {
        // 発火の閾値
        public const float HakkaSikii = 1.0f;

        // メニューで変更する値（Game1.Resetで初期化）
        public static float More;          // 漏れ
        public static float HakkaTame;     // 発火で周囲に渡す興奮
        public static float HakkaYokusei;  // 発火でその外側に渡す抑制
        public static float NoisePow;      // ノイズの強さ
        public static float HakkaCntMax;   // 発火後に光っているステップ数

        // 電位
        float Deni;
        // 周囲から予約された入力（YoyakuAddで電位に加える）
        public float Yoyaku;
        // このステップで発火したか
        public bool HakkaF;
        // 残りの点灯ステップ数
        int HakkaCnt;
        // 表示色
        public Color Col = Color.Black;

        // 予約と電位は別のスレッドからも触られるので、このニューロンでロックする
        public void YoyakuAdd()
        {
            lock (this)
            {
                Deni += Yoyaku;
                Yoyaku = 0;
            }
        }

        public void Update(float aColSyuuki, Random rand)
        {
            lock (this)
            {
                Deni += rand.NextF() * NoisePow;
                Deni -= Deni * More;

                HakkaF = false;
                if (HakkaCnt > 0)
                {
                    HakkaCnt--;
                }
                else if (Deni >= HakkaSikii)
                {
                    HakkaF = true;
                    Deni = 0;
                    HakkaCnt = (int)HakkaCntMax;
                }
            }

            if (HakkaCnt > 0)
            {
                float Lum = 0.5f * MathHelper.Clamp(HakkaCnt / HakkaCntMax, 0, 1);
                Col = jC.getRGBColorFromHLS(aColSyuuki, 1, Lum);
            }
            else
            {
                Col = Color.Black;
            }
        }
    }
}
