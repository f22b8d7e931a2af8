/*
 * Shifts every character of a string up or down by ten code units, so shifting one way and then
 * the other restores the original text.
 */
using MySql.Data.MySqlClient;
using MySqlX.XDevAPI.Relational;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RepartosNet
{
    /// <summary>
    /// Lógica de interacción para TramitarReparto.xaml
    /// </summary>
    /// 
    public partial class TramitarReparto : Page
    {

        /// <summary>
        /// With converttopass true each character moves up by ten, otherwise down by ten; for
        /// example "A" (65) becomes "K" (75) and back. An empty input returns an empty string.
        /// </summary>
        private string ConvertToPassword(string valorsinpass, bool converttopass)
        {

            string tempPassword = "";
            for (int i = 0; i < valorsinpass.Length; i++)
            {
                string letra = valorsinpass.Substring(i, 1);
                int asciiCode = Convert.ToChar(letra);
                if (converttopass)
                {
                    asciiCode = asciiCode + 10;
                }
                else
                {
                    // A character below code ten gives a negative value here, which Convert.ToChar
                    // rejects with an OverflowException.
                    asciiCode = asciiCode - 10;

                }
                tempPassword = tempPassword + Convert.ToChar(asciiCode);

            }
            return tempPassword;

        }
    }
}
