/*
 * Runs a window that edits a colour through hue, saturation, lightness and alpha sliders, matching
 * text boxes and a hex box. Each control's change handler recomputes the edited colour from the
 * sliders, refreshes the other controls and sends the colour to a callback registered through
 * SetTargetColorUpdate. The stopevent flag is raised while controls are written in code, so those
 * writes do not re-enter the handlers. A SetTarget or SetTargetColorUpdate call records the
 * starting colour. Cancel, or closing the window without OK, sends that starting colour back
 * through the callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BlueStickyNote
{
    /// <summary>
    /// ColorPicker.xaml の相互作用ロジック
    /// </summary>
    public partial class ColorPicker : Window
    {
        //Slider限界値
        const float H_MIN = 0, H_MAX = 360, SL_MIN = 0, SL_MAX = 255;

        /// <summary>
        /// Set only by the generic SetTarget, together with target_t.
        /// </summary>
        private object target;//書き込むオブジェクト
        /// <summary>
        /// NONE takes index 0, so H, S, L and A (1 to 4) index the slider and textbox arrays
        /// directly.
        /// </summary>
        private enum ValueType { NONE,H,S,L,A};
        /// <summary>
        /// The starting colour that Cancel restores; it must be a SolidColorBrush, because every
        /// reader casts it to one.
        /// </summary>
        private System.Windows.Media.Brush target_defaultbrush;//デフォルトのブラシ
        private Type target_t;//オブジェクト型
        private SolidColorBrush target_brush;//色を取ってくるための参照のみ


        /// <summary>
        /// Receives every edited colour, and the default colour on cancel.
        /// </summary>
        public delegate void TargetColorUpdate(Color c);//アップデート用
        private TargetColorUpdate targetcolorupdate;
        private Slider[] slider;//スライダー一覧配列
        private TextBox[] textbox;//テキストボックス一覧
        /// <summary>
        /// A single flag, not a counter: any ResumeEvent clears it, even inside an outer
        /// StopEvent/ResumeEvent pair.
        /// </summary>
        private bool stopevent;//イベントストップ
        private Color editColor;//編集中の色

        /// <summary>
        /// H is in degrees (0 to 360); S and L use the sliders' 0 to 255 scale, not 0 to 1.
        /// </summary>
        private struct HSL { public int H, S, L; }//HSL型

        /// <summary>
        /// null until OK or Cancel runs; the Closing handler uses null to mean the window was
        /// closed some other way.
        /// </summary>
        private bool? push_ok;
        public ColorPicker()
        {
            InitializeComponent();

            //スライダー一覧
            slider = new Slider[] { null, slider_h, slider_s, slider_l, slider_a };
            //テキストボックス一覧
            textbox = new TextBox[] { null, textBox_h, textBox_s, textBox_l, textBox_a };


            //スライダーの変化イベントを設定
            for (int i = (int)ValueType.H; i < slider.Length; i++)
            {
                ////valueタグ(ValueType)を付与
                slider[i].Tag = (ValueType)i;
                // The control's Tag holds its ValueType, so one handler body serves every slider.
                slider[i].ValueChanged += (o, e) =>
                  {
                      if (IsEventStopping())//イベントスキップ
                      {
                          return;
                      }

                      SetValueFromSlider((ValueType)((Slider)o).Tag);

                  };

                //テキストボックスの変化イベントを設定
                textbox[i].Tag = (ValueType)i;
                textbox[i].TextChanged += (o, e) =>
                {
                    if (IsEventStopping())//イベントスキップ
                    {
                        return;
                    }
                    SetValueFromBox((ValueType)((TextBox)o).Tag);
                };
            }
            textBox_hex.TextChanged += (o, e) => 
            {

                if (IsEventStopping())//イベントスキップ
                {
                    return;
                }
                SetValueFromHexBox();
                
            };


            color_edit.MouseLeftButtonDown += (o, e) => { UseWindowColorPicker(); };
            // After OK (true) or Cancel (false) the flag is set, so closing from those buttons
            // does not run Cancel a second time.
            Closing += (o, e) =>
            {
                if (push_ok == null)
                {
                    Cancel();
                }
            };
        }
        //_brush 変更対象
        public void SetTarget<T>(T target)
        {
            ///ターゲットセット
            this.target = target;
            // The static type T is recorded, not the runtime type, so a RichTextBox passed as a
            // base type matches neither branch and the default brush is left as it was.
            target_t = typeof(T);
            if (target_t== typeof(RichTextBox))//RichTextBoxならBackground
            {
                this.target_defaultbrush = ((RichTextBox)this.target).Background;

            }else if(target_t== typeof(Rectangle)){//RectangleならFill
                this.target_defaultbrush = ((Rectangle)this.target).Fill;
            }


            // The cast throws InvalidCastException if the target's brush is not a SolidColorBrush.
            SetColorToAll(((SolidColorBrush)target_defaultbrush).Color);
        }

        /// <summary>
        /// ブラシをセットする
        /// </summary>
        /// <param name="brush"></param>
        public void SetTarget(Brush brush)
        {
            // The cast throws InvalidCastException for gradient or other non-solid brushes.
            SetTarget((SolidColorBrush)brush);
        }
        /// <summary>
        /// ブラシをセットする
        /// </summary>
        /// <param name="brush"></param>
        public void SetTarget(SolidColorBrush brush)
        {
            target_brush = brush;
            // The clone keeps the starting colour for Cancel even if the referenced brush is
            // changed later.
            target_defaultbrush = brush.Clone(); //参照状態でないと編集結果が反映されない
            SetColorToAll(((SolidColorBrush)target_defaultbrush).Color);

        }

        /// <summary>
        /// ブラシをセットする
        /// </summary>
        /// <param name="defaultcolor"></param>
        /// <param name="f"></param>
        public void SetTargetColorUpdate(Color defaultcolor, TargetColorUpdate f)
        {
            this.targetcolorupdate = f;
            this.target_defaultbrush = new SolidColorBrush(defaultcolor);

            SetColorToAll(((SolidColorBrush)target_defaultbrush).Color);
        }
        private void SetColorToTarget(Brush brush)
        {

            SetColorToTarget((SolidColorBrush) brush);
        }
        private void SetColorToTarget(SolidColorBrush brush)
        {

            
            // Only the colour is passed on, so the callback decides what to apply it to.
            targetcolorupdate(brush.Color);


           
            
            

        }


        //イベント抑制
        void StopEvent() { this.stopevent = true; }
        bool IsEventStopping() { return this.stopevent; }
        void ResumeEvent() { this.stopevent = false; }


        /// <summary>
        /// スライダーから値をセットする
        /// </summary>
        /// <param name="t">スライダータイプ</param>
        private void SetValueFromSlider(ValueType t)
        {
            StopEvent();
            // ValueType values double as array indexes, which is why both arrays start with a null
            // entry.
            int i = (int)t;
            
            // H, S and L are shown truncated (200.7 shows as 200); alpha keeps the slider's full
            // double, e.g. 0.35.
            if (ValueType.A != t)
            {
                //RGBのときはint
                textbox[i].Text = "" + (int)slider[i].Value;
            }
            else
            {
                //Aはdouble
                textbox[i].Text = "" + slider[i].Value;
            }


            //編集色セット
            SetEditColor();

            /////16進数表示セット
            SetValueToHexBox(editColor);

            ResumeEvent();
        }
        /// <summary>
        /// テキストボックスから値をセットする
        /// </summary>
        /// <param name="t">スライダータイプ</param>
        private void SetValueFromBox(ValueType t)
        {
            StopEvent();
            int i = (int)t;
            // GetValueOfTextBox returns -1 for text that does not parse, and in-range input is
            // never negative, so s < 0 marks bad input.
            float s = 0;
 
            if (t == ValueType.H)
            {
                // Out-of-range input is clamped and then truncated: "400" gives 360, "12.7" gives
                // 12. The box keeps the typed text; only the slider gets the clamped value.
                s = (int)GetValueOfTextBox(textbox[i], H_MIN, H_MAX);
            }
            else if (t == ValueType.A)
            {
                //Aは0~1
                s = GetValueOfTextBox(textbox[i], 0.0f, 1.0f);
            }
            else
            {
                s = (int)GetValueOfTextBox(textbox[i], SL_MIN, SL_MAX);
            }

            if (s < 0)//異常値
            {
                ResumeEvent();//イベント再
                return;//何もしない
            }

            // The slider then keeps the last valid value, which SetEditColor reads.
            slider[i].Value = s;

            //編集色セット
            SetEditColor();

            /////16進数表示セット
            SetValueToHexBox(editColor);

            ResumeEvent();
            
        }
        /// <summary>
        /// 16進数テキストボックスから値をセットする
        /// </summary>
        private void SetValueFromHexBox() 
        {
            // Incomplete or mistyped codes return null, so the other controls stay unchanged while
            // typing.
            Color? c = HexToRGB(textBox_hex.Text);
            if (c == null)
            {
                return;
            }
            
            SetColorToAll(c.Value);
           
        }


        /// <summary>
        /// 初期色であるC色から全部の情報を変更
        /// </summary>
        /// <param name="c"></param>
        private void SetColorToAll(Color c)
        {
            StopEvent();

            // Converting to HSL truncates S and L to whole steps, so the colour shown afterwards
            // can differ slightly from c.
            HSL c_hsl=RGBtoHSL(c);
            slider[(int)ValueType.H].Value = c_hsl.H;
            slider[(int)ValueType.S].Value = c_hsl.S;
            slider[(int)ValueType.L].Value = c_hsl.L;
            // ScA is alpha as a float from 0 to 1, which matches the alpha slider's range.
            slider[(int)ValueType.A].Value = c.ScA;
            textbox[(int)ValueType.H].Text = "" + c_hsl.H;
            textbox[(int)ValueType.S].Text = "" + c_hsl.S;
            textbox[(int)ValueType.L].Text = "" + c_hsl.L;
            textbox[(int)ValueType.A].Text = "" + c.ScA;

            // The first hex write shows c itself; the write after SetEditColor replaces it with
            // the colour rebuilt from the sliders.
            SetValueToHexBox(c);

            //編集色セット
            SetEditColor();

            ResumeEvent();

            ///////16進数表示セット
            SetValueToHexBox(editColor);
        }

        /// <summary>
        /// 16進値ボックスに値をセットする
        /// </summary>
        /// <param name="editcolor"></param>
        private void SetValueToHexBox(Color editcolor){
            StopEvent();
            //編集色での16進表現から色の情報をセット

            textBox_hex.Text = RGBtoHex(editcolor);

            ResumeEvent();
        }

        /// <summary>
        /// アルファを編集色に反映
        /// </summary>
        private void SetValueFromAlpha() {

            // Changes only the alpha channel and leaves R, G and B as they were.
            editColor.ScA = (float)slider_a.Value;
        }



        /// <summary>
        /// テキストボックスの値から色をセットする
        /// </summary>
        private void SetEditColor()
        {
            // Reads the sliders, which keep each box's last valid value, so they must be written
            // before this call. H, S and L are whole numbers, as in their boxes.
            editColor = HSLtoRGB((int)slider[(int)ValueType.H].Value, (int)slider[(int)ValueType.S].Value, (int)slider[(int)ValueType.L].Value);
            editColor.ScA = (float)slider[(int)ValueType.A].Value;

            // The preview rectangle's brush is the one handed on to the target callback.
            color_edit.Fill = new SolidColorBrush(editColor);

            //ブラシ更新
            SetColorToTarget(this.color_edit.Fill);
        }

        //HSLからRGB変換
        private Color HSLtoRGB(HSL hsl) { return HSLtoRGB(hsl.H, hsl.S, hsl.L); }
        private Color HSLtoRGB(float h, float s, float l)
        {
            // S and L are divided by 255 to reach HslColor's 0 to 1 scale: for example, S 255
            // becomes 1.0 and L 128 becomes about 0.502.
            return HslColor.ToRgb(new HslColor(h, s / SL_MAX, l / SL_MAX));
        }
        float CalcForHSLtoRGB(float n1, float n2, float hue)
        {
            // The hue is shifted by 180 degrees, wrapping at 360. Shifted values below 60 ramp
            // from n1 to n2, values up to 180 give n2, values up to 240 ramp back, and the rest
            // give n1. Hue 0 shifts to 180 and gives n2.
            hue = (hue + H_MAX / 2) % H_MAX;
            if (hue < (H_MAX / 2) / 3) return ((n1) + (n2 - n1) * hue / (H_MAX / 2 / 3));//60未満
            if (hue < H_MAX / 2) return n2;//180未満
            if (hue < ((H_MAX / 2) / 3) * 4) return ((n1) + (n2 - n1) * (((H_MAX / 2) / 3) * 4 - hue) / ((H_MAX / 2) / 3));
            return n1;
            
        }
        private HSL RGBtoHSL(Color c)
        {
            HslColor hsl = HslColor.FromRgb(c);
            // Truncation maps S or L 0.5 to 127 (0.5 × 255 = 127.5).
            return new HSL() { H = (int)hsl.H, S=(int)(hsl.S*SL_MAX), L=(int)(hsl.L*SL_MAX) };
        }

        private Color? HexToRGB(string hex)
        {
            // Only a whole #AARRGGBB code is a colour, so a code being typed is left as it is.
            if (!System.Text.RegularExpressions.Regex.IsMatch(hex, "^#[0-9A-Fa-f]{8}$"))
                return null;
            return MyWork.HexToColor(hex);

        }
        private string RGBtoHex(Color c){

            return MyWork.ColorToHex(c);

        }
        private string HSLtoHex(HSL hsl){
            Color rgb=HSLtoRGB(hsl.H, hsl.S, hsl.L);
            return RGBtoHex(rgb);
        }

        /// <summary>
        /// テキストボックスから値を取得
        /// </summary>
        /// <param name="t"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        float GetValueOfTextBox(TextBox t, float min, float max)
        {
            // -1 is the parse-failure marker that SetValueFromBox tests for.
            float value = -1;

            try
            {
                // float.Parse follows the current culture, so the decimal separator depends on
                // system settings.
                value = float.Parse(t.Text);
                if (value < min) value = min;
                if (value > max) value = max;
            }
            catch (Exception)
            {
            }
            
            return value;

            
      
        }
        /// <summary>
        /// 色を選択
        /// </summary>
        void UseWindowColorPicker(){

            // Uses the Windows Forms colour dialog, which has no alpha channel.
            System.Windows.Forms.ColorDialog cd=new System.Windows.Forms.ColorDialog();
            if (cd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {

                Color c = new Color();
                c.R = cd.Color.R;
                c.G = cd.Color.G;
                c.B = cd.Color.B;
                // The dialog's colour gets the current alpha, so choosing a colour keeps the
                // existing transparency.
                c.A = editColor.A;//アルファは変更しない

                //1b1a1aなどが入って色判定違くなるのを防ぐ
                Color hsl_to_rgb = HSLtoRGB(RGBtoHSL(c));
                hsl_to_rgb.A = 255;
                color_edit.Fill = new SolidColorBrush(hsl_to_rgb);


                SetColorToAll(c);
            }

        }

        /// <summary>
        /// OKボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            OK();
            End();
        }
        /// <summary>
        /// OK処理
        /// </summary>
        void OK()
        {
            // Marks the edit as accepted, so closing the window leaves the last sent colour in
            // place.
            push_ok = true;
        }




        private void button_Copy_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
            End();
        }
        /// <summary>
        /// キャンセル処理
        /// </summary>
        void Cancel()
        {

            //ここでデフォルトカラーに戻す

            this.push_ok = false;
            // Sends the starting colour back through the callback, undoing the live edits.
            SetColorToTarget(this.target_defaultbrush);
            

        }

        /// <summary>
        /// 終了処理。
        /// </summary>
        private void End()
        {
            
            Close();


        }

        

    }
}
