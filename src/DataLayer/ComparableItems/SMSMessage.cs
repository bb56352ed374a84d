/*
 * Represents one SMS, either from the phone or saved to a file, and converts it to and from a
 * line-based text format. SerializeContent writes one "Name:value" line per field and puts the
 * body after a final "Text:" line. DeserializeContent reads fields until that line and joins the
 * rest as the body. GenerateMessageToSave builds a Saved message with a fallback display name.
 * SavedMessageExistsInPhone deserializes every file in a folder to find a match on text, number
 * and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using System.Globalization;
using RalreNor.AndroidHelpers;
using RalreNor.Screens.Big.MenuScreens;

namespace RalreNor.DataLayer.ComparableItems
{
    public class SMSMessage : IDateSortableItem
    {
        public enum MessageStateType
        {
            Sent = 0,
            Received = 1,
            Saved = 2,
        }

        public string MessageID = null;
        public long ContactID;
        public string ContactNumber;
        public string DisplayName;
        public DateTime Time { get; set; }
        public bool IsRead;
        public MessageListScreen.MessageType Type;
        public string Text;

        //Filedata for saved messages
        public bool IsSavedMessage;
        public string SavedFilePath;
        public bool LoadMessageContentToSMSEditor;

        /// <summary>
        /// Separates a field name from its value, and only its first occurrence on a line counts
        /// when reading back, so values may themselves contain ":".
        /// </summary>
        private const string DELIM = ":";

        //Ordering from latest on top to the oldest
        public int CompareTo(IDateSortableItem other)
        {
            return -DateTime.Compare(this.Time, other.Time);
        }

        public string SerializeContent()
        {
            // The IsSent field has three values: Sent writes "true", Saved writes "saved", and any
            // other type writes "false", which DeserializeContent reads back as Inbox.
            string isSentState = "false";
            if (Type == MessageListScreen.MessageType.Sent)
                isSentState = "true";
            if (Type == MessageListScreen.MessageType.Saved)
            {
                isSentState = "saved";
            }
            string file = "";
            file += "MessageID" + DELIM + MessageID + "\n";
            file += "ContactID" + DELIM + ContactID + "\n";
            file += "ContactNumber" + DELIM + ContactNumber + "\n";
            file += "DisplayName" + DELIM + DisplayName + "\n";
            file += "IsRead" + DELIM + (IsRead ? "true" : "false") + "\n";
            file += "IsSent" + DELIM + isSentState + "\n";
            // The invariant culture matches the DateTime.Parse call in DeserializeContent, so the
            // stored time reads back the same on devices with any locale.
            file += "Time" + DELIM + Time.ToString(CultureInfo.InvariantCulture) + "\n";
            // The body goes on the lines after "Text:", so multi-line text needs no escaping, but
            // it must stay last because the reader stops reading fields at that line.
            file += "Text" + DELIM + "\n" + Text;
            return file;
        }

        public static SMSMessage DeserializeContent(string filePath)
        {
            List<string> lines = FileOperations.GetFileTextLines(filePath);
            SMSMessage message = new SMSMessage();
            message.IsSavedMessage = true;
            // Any message read from a file is flagged as saved and remembers its path.
            message.SavedFilePath = filePath;

            int currentLine = 0;
            for (; currentLine < lines.Count; currentLine++)
            {
                try
                {
                    string l = lines[currentLine];
                    string[] splitLine = l.Split(new string[] { DELIM }, StringSplitOptions.None);
                    if (splitLine.Length == 0)
                        continue;
                    string variableName = splitLine[0];
                    // The value is everything after the first ":", so "DisplayName:A:B" gives
                    // "A:B"; a line with no ":" makes Substring throw, and the catch below skips
                    // that line.
                    string variableValue = l.Substring(variableName.Length + 1);

                    // Unknown field names are ignored, and a missing field keeps its default
                    // value.
                    if (variableName == "MessageID")
                        message.MessageID = variableValue;
                    else if (variableName == "ContactID")
                        message.ContactID = Convert.ToInt64(variableValue);
                    else if (variableName == "ContactNumber")
                        message.ContactNumber = variableValue;
                    else if (variableName == "DisplayName")
                        message.DisplayName = variableValue;
                    else if (variableName == "IsRead")
                        message.IsRead = (variableValue == "true");
                    else if (variableName == "IsSent")
                    {
                        // An IsSent value other than these three leaves Type at its default.
                        if (variableValue == "false")
                            message.Type = MessageListScreen.MessageType.Inbox;
                        else if (variableValue == "saved")
                        {
                            message.Type = MessageListScreen.MessageType.Saved;
                        }
                        else if (variableValue == "true"){
                            message.Type = MessageListScreen.MessageType.Sent;
                        }
                    }
                    else if (variableName == "Time")
                        message.Time = DateTime.Parse(variableValue, CultureInfo.InvariantCulture);
                    else if (variableName == "Text")
                        break;

                }
                catch (Exception e)
                {
                    // A failure on one line, such as a ContactID that is not a number, is logged
                    // and reading goes on with the next line.
                    ExceptionLogger.LogException(e, false, true);
                }
            }

            // After the break, currentLine points at the "Text:" line, so the body starts on the
            // next line; lines ["Text:", "hi", "there"] give "hi\nthere" with no trailing newline.
            // With no "Text:" line, currentLine equals the line count and Text stays null.
            for (int i = currentLine + 1; i < lines.Count; i++)
            {
                message.Text += lines[i];
                if (i != lines.Count - 1)
                    message.Text += "\n";
            }



            return message;
        }

        /// <summary>
        /// Generates a saveable message and marks it for saving.
        /// Falls back to the number, then to the current date, when no contact name is given.
        /// </summary>
        public static SMSMessage GenerateMessageToSave(string message, string SMSnumber, string ContactName)
        {
            SMSMessage savedMessage = new SMSMessage();
            savedMessage.Text = message;
            savedMessage.Type = MessageListScreen.MessageType.Saved;
            savedMessage.ContactNumber = SMSnumber;
            savedMessage.DisplayName = ContactName;
            savedMessage.IsRead = true;
            savedMessage.Time = DateTime.Now;

            // The name fallback works like this: with no name but number "123", DisplayName
            // becomes "123"; with neither, it becomes the formatted current date.
            if (string.IsNullOrEmpty(savedMessage.DisplayName))
            {
                if (!string.IsNullOrEmpty(savedMessage.ContactNumber))
                {
                    savedMessage.DisplayName = savedMessage.ContactNumber;
                }
                else
                {
                    savedMessage.DisplayName = Helpers.Operations.FormatDate(DateTime.Now, false);
                }
            }
            return savedMessage;
        }

        /// <summary>
        /// Checks whether a saved message with the same text, number and name already exists in the folder
        /// </summary>
        public static bool SavedMessageExistsInPhone(string folderName, SMSMessage newMsg)
        {
            // Every file is fully read and parsed until the first match, so the cost grows with
            // the number of saved messages. The strings are compared with ==, which is
            // case-sensitive.
            var allFiles = FileOperations.GetFilesInFolder(folderName);

            foreach (var fileName in allFiles)
            {
                SMSMessage msg = DeserializeContent(fileName);
                if (msg.Text == newMsg.Text && msg.ContactNumber == newMsg.ContactNumber && msg.DisplayName == newMsg.DisplayName)
                    return true;
            }
            return false;
        }
    }
}
