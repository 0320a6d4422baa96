/*
 * Draws queued text over translucent dark-blue boxes each frame. Callers fill a jFontBuf with
 * font, text, position, colour and scale and pass it to jFontDrawMgr.Add; Draw renders every
 * queued entry and then empties the queue, so text meant to stay visible must be added again each
 * frame. The manager is a drawable game component that registers itself on construction and loads
 * its font and a one-pixel white texture in LoadContent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace Cmn
{
    public struct jFontBuf
    {
        public SpriteFont spriteFont;
        public String text;
        public Vector2  position;
        public Color color;
        public float scale;

        public jFontBuf( SpriteFont aSpriteFont, String aText, Vector2 aPosition, Color aColor, float aScale){
            this.spriteFont = aSpriteFont;
            this.text = aText;
            this.position = aPosition;
            this.color = aColor;
            this.scale = aScale;
        }
    }

    //------------------------------------------------------------------------
    // フォント重ね描き
    //------------------------------------------------------------------------
    public class jFontDrawMgr : DrawableGameComponent
    {
        SpriteBatch SpriteBatch;
        Texture2D WhiteTexture;
        public SpriteFont UmeFont;

        // 毎フレーム更新
        private List<jFontBuf> fontBufList = new List<jFontBuf>();

        // コンストラクタ
        public jFontDrawMgr(Game game) : base(game)
        {
            // Registering here means creating the manager is enough for the game to call
            // LoadContent and Draw.
            game.Components.Add(this);

            UpdateOrder = 50;
            //draw時の順番
            //絵が重なったときにどちらを優先するか
            DrawOrder = 90;
        }

        //描画の追加
        public void Add(jFontBuf aFontBuf)
        {
            // Requests pile up until the next Draw; duplicates are drawn twice.
            fontBufList.Add(aFontBuf);
        }

        //フォントの読みこみ
        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            UmeFont = Game.Content.Load<SpriteFont>("Font/ume-pgs5");

            // 背景の矩形描画の為のテクスチャを作成
            WhiteTexture = new Texture2D(GraphicsDevice, 1, 1);
            // A 1x1 white pixel that SpriteBatch.Draw stretches over any rectangle and tints to
            // the box colour.
            Color[] dataArray = new Color[]{Color.White};
            WhiteTexture.SetData(dataArray);
        }

        //描きます
        public override void Draw(GameTime gameTime)
        {
            // Default Begin draws in call order, so each box sits under its own text.
            SpriteBatch.Begin();
            foreach (jFontBuf fontBuf in fontBufList)
            {
                Vector2 fontSize = fontBuf.spriteFont.MeasureString(fontBuf.text);

                // 背景の矩形をレイアウトシステムによって用意された領域に配置する
                Rectangle backRect = new Rectangle(
                    (int)fontBuf.position.X,
                    (int)fontBuf.position.Y,
                    (int)fontSize.X,
                    (int)fontSize.Y
                );
                
                // The box starts at the text's unscaled measured size at its position, goes
                // through Place with 0.01 margins, then becomes the client area in which the text
                // is placed centred.
                DebugSample.Layout layout = new DebugSample.Layout(SpriteBatch.GraphicsDevice.Viewport);
                backRect = layout.Place(backRect, 0.01f, 0.01f, DebugSample.Alignment.None);

                fontSize = fontBuf.spriteFont.MeasureString(fontBuf.text);


                layout.ClientArea = backRect;   // ClientAreaフィールドの変更により再計算される
                       //↓用意された領域内の中央の位置。この矩形の領域の左上の座標。Vector2で指示
                    Vector2 textPosition = 
                        layout.Place(fontSize, 0.01f, 0.01f, DebugSample.Alignment.Center);

                    // 背景の矩形の大きさ
                    //↓矩形の大きさ文字に合わせる
                    backRect.Height = (int)(backRect.Height * fontBuf.scale);
                    //↓矩形の幅文字に合わせる
                    backRect.Width = (int)(backRect.Width * fontBuf.scale);
                    // Size is scaled after placement to match the scaled text: a 100x20 measure at
                    // scale 1.5 gives a 150x30 box, dark blue at alpha 180.
                    SpriteBatch.Draw(WhiteTexture, backRect, new Color(0,0,80 ,180));

                    // テキスト描画
                    SpriteBatch.DrawString(
                        fontBuf.spriteFont,
                        fontBuf.text,
                        textPosition,
                        fontBuf.color
                        ,0.0f,Vector2.Zero,fontBuf.scale,SpriteEffects.None,1.0f);
                }


            // Every entry queued since the last frame is drawn exactly once before the list is
            // emptied.
            SpriteBatch.End();

            // たまったものを消す
            fontBufList.Clear();
        }
    }
}
