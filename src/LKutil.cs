/*
 * Filters one key press for a WPF TextBox and returns true when the key must be swallowed; the
 * assignment window sets e.Handled from that result. Mode 90 is a time mask and mode 5 is a date
 * mask: only digits pass, and when the caret sits at 2 or 5 a separator is appended. Mode 0 only
 * caps the length, and any other mode lets the key through.
 */
using NSNFileControL;
using Microsoft.VisualBasic;
using System;
using System.Windows;
using System.Windows.Controls;
namespace RepartosNet
{
    public class Lkutil
    {
        public bool PantX(Control ctrl, int tipo, int lgth, string keyascii)
        {
            // nPos and cTex keep 0 and "" when the control is not exactly a TextBox, because the
            // type-name switch below matches only that one name.
            int nLen, nSL, nPos = 0;
            String cTex = "";
            switch (tipo)
            {
                case 90:
                    int asciihora = Strings.Asc(keyascii);
                    if (asciihora == 8)
                    {
                        return true;
                    }
                    if (asciihora >= Strings.Asc("0") && asciihora <= Strings.Asc("9"))
                    {
                        switch (ctrl.GetType().ToString())
                        { case "System.Windows.Controls.TextBox": nPos = (ctrl as TextBox).SelectionStart; cTex = (ctrl as TextBox).Text.Trim(); break; }
                        
                        // The separator is appended to the trimmed text and the caret moves past
                        // it, as in the date mask. Typing 1, 2, then 3 gives "12:3".
                        if (nPos == 2 || nPos == 5)
                        {
                            cTex = cTex + ":";
                            (ctrl as TextBox).Text = cTex.Trim();
                            (ctrl as TextBox).SelectionStart = nPos + 1;
                        }
                        if (nPos == lgth)
                        {
                            Console.Beep();
                            return true;
                        }
                        return false;
                    }
                    Console.Beep();
                    return true;
                case 5:
                    int asciifecha = Strings.Asc(keyascii);
                    if (asciifecha == 8)
                    {
                        return true;
                    }
                    if (asciifecha >= Strings.Asc("0") && asciifecha <= Strings.Asc("9"))
                    {
                        switch (ctrl.GetType().ToString())
                        { case "System.Windows.Controls.TextBox": nPos = (ctrl as TextBox).SelectionStart; cTex = (ctrl as TextBox).Text.Trim(); break; }
                        
                        if (nPos == 2 || nPos == 5)
                        {
                            cTex = cTex + "/";
                            (ctrl as TextBox).Text = cTex.Trim();
                            (ctrl as TextBox).SelectionStart = nPos + 1;
                            // Returning false lets the digit itself land after the slash: with
                            // "12" and the caret at 2, typing 3 gives "12/3".
                            return false;
                        }
                        // The length is read before this key is added, so the text is parsed once
                        // it reaches 8 characters. A failed parse empties the box, and either way
                        // the key is blocked, which holds the date at 8 characters.
                        if (cTex.Trim().Length >= 8)
                        {
                            try
                            {
                                Convert.ToDateTime(cTex.Trim());
                            }
                            catch
                            {
                                MessageBox.Show("Fecha no válida");
                                (ctrl as TextBox).Text = "";
                                (ctrl as TextBox).SelectionStart = 0;
                            }
                            return true;
                        }
                        return false;
                    }

                    // A non-digit key in date mode is always blocked; the length test only decides
                    // whether a beep warns that the box is full.
                    nLen = (ctrl as TextBox).Text.Trim().Length;

                    nSL = (ctrl as TextBox).SelectionLength;

                    if ((nLen - nSL) < lgth)
                    { }
                    else
                    {
                        Console.Beep();
                    }
                    return true;

                case 0:
                    cTex = (ctrl as TextBox).Text;

                    nLen = (ctrl as TextBox).Text.Trim().Length;

                    // Contemplamos el caso en que se haya seleccionado una    // parte del texto.
                    nSL = (ctrl as TextBox).SelectionLength;
                    // Selected characters will be replaced, so they don't count. With lgth 2 and
                    // "AB", no selection means a beep and a block, while one selected character
                    // gives 2 - 1 = 1 and lets the key in.
                    if ((nLen - nSL) < lgth)
                    { }
                    else
                    {
                        Console.Beep();
                        return true;
                    }

                    break;
            }
            return false;
        }
    }
}
