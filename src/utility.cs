using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace HDHR_VCR
{
    internal static class utility
    {
        //method to turn 'font ; size' into a font object
        public static Font getFontFromString(string fontString)
        {
            // Every rejected input ends in this system default font instead of an exception; only
            // a string with exactly one ';' gets past the check below.
            Font retFont = SystemFonts.DefaultFont;

            string foundFontName = "";
            float foundFontSize = 0;

            //split the string to find the name and size
            string[] foundFont = fontString.Split(';');

            //should only be able to find 2 things
            if(foundFont.Length != 2)
            {
                return retFont;
            }

            //get the font string
            foundFontName = foundFont[0].Trim();

            //get the size string
            bool success = float.TryParse(foundFont[1].Trim(), out foundFontSize);

            //if the size wasn't a valid float: return the default size
            if(!success)
            {
                return retFont;
            }

            //if we got this far, try to create a font from the info we got
            try
            {
                // Font throws for sizes such as zero, negative or NaN; that is caught below and
                // the default is returned.
                return new Font(foundFontName, foundFontSize);
            }
            catch (Exception) { }           //if it couldn't be made: we'll return default size later

            //return default size
            return retFont;
        }

        //method to turn font to string: 'font name ; font size'
        public static string getFontString(Font font)
        {
            // This is the format getFontFromString reads back, e.g. "Arial; 9.75"; SizeInPoints
            // means a font made in another unit is still stored as points.
            return font.Name + "; " + Math.Round(font.SizeInPoints, 2);
        }

        //global method to format sizes
        public static string sizeToString(long size)
        {
            string label = " bytes";
            string format = "N0";

            double readableSize = size;

            // The thresholds are powers of 1024 (2^40, 2^30, 2^20, 2^10), and negative sizes stay
            // in bytes. Each larger unit shows one more decimal place, so 1536 gives "1.5 KB" and
            // 1572864 gives "1.50 MB".
            if (size >= 1099511627776)
            {
                readableSize = ((double)size) / 1099511627776;
                label = " TB";
                format = "N4";
            }
            else if (size >= 1073741824)
            {
                readableSize = ((double)size) / 1073741824;
                label = " GB";
                format = "N3";
            }
            else if (size >= 1048576)
            {
                readableSize = ((double)size) / 1048576;
                label = " MB";
                format = "N2";
            }
            else if (size >= 1024)
            {
                readableSize = ((double)size) / 1024;
                label = " KB";
                format = "N1";
            }

            string returnSize = readableSize.ToString(format) + label;
                
            return returnSize;
        }

        //method that makes the context menu for the rtb
        public static ContextMenuStrip rtbContextMenu()
        {
            //create the context menu
            ContextMenuStrip newMenu = new ContextMenuStrip();
            newMenu.ShowImageMargin = false;

            //---add the specific menu items + click events to the menu---

            //cut
            newMenu.Items.Add("Cut", null, (sender, e) => SendKeys.Send("^x"));

            //copy
            newMenu.Items.Add("Copy", null, (sender, e) => SendKeys.Send("^c"));
            
            //paste
            newMenu.Items.Add("Paste", null, (sender, e) => SendKeys.Send("^v"));

            //line
            newMenu.Items.Add(new ToolStripSeparator());

            //select all
            newMenu.Items.Add("Select All", null, (sender, e) =>
            {
                // The menu must only be attached to RichTextBoxes, since any other source control
                // makes this cast throw.
                RichTextBox rtb = (RichTextBox)newMenu.SourceControl;

                // Focus first so the Ctrl+A lands in this box.
                if (!rtb.Focused)
                {
                    rtb.Focus();
                }

                SendKeys.Send("^a");
            });

            //clear
            newMenu.Items.Add("Clear", null, (sender, e) =>
            {
                RichTextBox rtb = (RichTextBox)newMenu.SourceControl;

                // Read-only boxes keep their text.
                if (!rtb.ReadOnly)
                {
                    rtb.Clear();
                }
            });
            

            //return the context menu
            return newMenu;
        }

        //this will add a link to the rtb
        public static void addLink(RichTextBox rtb, String linkText)
        {
            //grab the current position the link will start at
            int startIndex = rtb.Text.Length;

            //as we're using the rtb's Tag to store the links data, and the user could change it:
            //we create a tag if it's empty, otherwise we'll add to any previous links found
            Tuple<int, String> curLink = new Tuple<int, string>(startIndex, linkText);

            // The spaces keep the link apart from neighbouring text. The stored tuple keeps the
            // start of the leading space and the unpadded text, so at text length 10, "abc" goes
            // in as " abc " over 10-14 with the underlined part at 11-13.
            linkText = " " + linkText + " ";


            // The handlers are attached only on the first link, so they are never doubled. Tag
            // must stay null or this list, because both handlers and the add at the end cast it.
            if (rtb.Tag == null)
            {
                rtb.Tag = new List<Tuple<int, String>>();

                //setup the finding of this rtb's links: to become a mouse float-over 'hand', and to open when clicked
                Size charSize = TextRenderer.MeasureText("X", rtb.Font);

                //handle mouse moves
                rtb.MouseMove += delegate(object o, MouseEventArgs i)
                {
                    //check whether cursor is within the client rect but to the right/below the final character
                    bool isBelowEndOfText = false;

                    // GetCharIndexFromPosition snaps to the nearest character, so empty space past
                    // the text would map onto a trailing link; one measured character beyond the
                    // end rules that out. charSize uses the font as it was at the first link.
                    Point endPoint = rtb.PointToScreen(rtb.GetPositionFromCharIndex(rtb.Text.Length));
                    Point endPoint2 = endPoint;
                    endPoint2.X += charSize.Width;
                    endPoint2.Y += charSize.Height;

                    if (Cursor.Position.Y > endPoint2.Y)
                    {
                        isBelowEndOfText = true;
                    }
                    if (Cursor.Position.Y > endPoint.Y)
                    {
                        if (Cursor.Position.X > endPoint2.X)
                        {
                            isBelowEndOfText = true;
                        }
                    }

                    if (isBelowEndOfText)
                    {
                        rtb.Cursor = Cursors.IBeam;
                        return;
                    }


                    //handle float over on link: check if we're within link area
                    int index = rtb.GetCharIndexFromPosition(rtb.PointToClient(Cursor.Position));

                    bool found = false;

                    //iterate over all the links
                    foreach (Tuple<int, String> tup in (List<Tuple<int, String>>)rtb.Tag)
                    {
                        // The range runs from the leading space through the last link character,
                        // which is 10-13 in the example above.
                        if (index >= tup.Item1 && index <= tup.Item1 + tup.Item2.Length)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        rtb.Cursor = Cursors.Hand;
                    }
                    else
                    {
                        rtb.Cursor = Cursors.IBeam;
                    }
                };

                //handle clicking of links
                rtb.MouseClick += delegate(object o, MouseEventArgs i)
                {
                    //check the clicking of links by: only open links when using left-click
                    if (i.Button != MouseButtons.Left)
                    {
                        return;
                    }

                    //check whether cursor is within the client rect but to the right/below the final character: discard if so
                    Point endPoint = rtb.PointToScreen(rtb.GetPositionFromCharIndex(rtb.Text.Length));
                    // This is the same end-of-text test as on mouse move, so clicks in empty space
                    // past the text open nothing.
                    Point endPoint2 = endPoint;
                    endPoint2.X += charSize.Width;
                    endPoint2.Y += charSize.Height;

                    if (Cursor.Position.Y > endPoint2.Y)
                    {
                        return;
                    }
                    if (Cursor.Position.Y > endPoint.Y)
                    {
                        if (Cursor.Position.X > endPoint2.X)
                        {
                            return;
                        }
                    }

                    //grab index from mouse click
                    int index = rtb.GetCharIndexFromPosition(rtb.PointToClient(Cursor.Position));

                    //iterate over all the links
                    foreach (Tuple<int, String> tup in (List<Tuple<int, String>>)rtb.Tag)
                    {
                        if (index >= tup.Item1 && index <= tup.Item1 + tup.Item2.Length)
                        {
                            // The link text itself goes to the shell, so it must be something the
                            // shell can open.
                            System.Diagnostics.Process.Start(tup.Item2);
                            break;
                        }
                    }
                };
            }

            //append the text
            rtb.AppendText(linkText);

            //select it
            rtb.Select(startIndex + 1, linkText.Length - 2);

            //make it look like a link
            rtb.SelectionColor = Color.Blue;
            // The underline is based on the box's font, not on the current selection font.
            rtb.SelectionFont = new Font(rtb.Font, FontStyle.Underline);



            //add the link location/text to the rtb tag
            ((List<Tuple<int, String>>)rtb.Tag).Add(curLink);
        }
    }
}
