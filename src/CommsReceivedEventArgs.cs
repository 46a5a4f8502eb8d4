/*
 * Parses a reply body into a CommsData: the first line becomes Command and each later line becomes
 * one Content entry.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ACPlus
{
    public class CommsReceivedEventArgs : EventArgs
    {
        internal CommsReceivedEventArgs(string text)
        {
            StringReader reader = new StringReader(text);

            Data = new CommsData { Command = reader.ReadLine(), Content = new Dictionary<string, string>() };

            string line = reader.ReadLine();
            while (line != null)
            {
                // Splits at the first colon, so "slot:a:b" gives key "slot" and value "a:b". A
                // line with no colon, or with a leading colon, becomes a key with a null value.
                if (line.IndexOf(':') >= 1)
                {
                    Data.Content.Add(line.Remove(line.IndexOf(':')), line.Remove(0, line.IndexOf(':') + 1));
                }
                else
                {
                    Data.Content.Add(line, null);
                }

                line = reader.ReadLine();
            }
        }

        public CommsData Data { get; private set; }
    }
}
