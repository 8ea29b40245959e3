/*
 * One pop-up message memo within a network's list in the message history, written as a
 * MessageRecord element with up to four attributes. XmlSerializer skips the typed nullable fields
 * and goes through the paired string properties instead: their getters turn each value into text
 * and their setters parse it back. A null field makes its getter return null, so that attribute is
 * left out of the file, and an empty attribute reads back as null.
 */
using System;
using System.Xml.Serialization;

namespace RenveVel.Model.MessageHistory
{
    [XmlRoot(ElementName = "MessageRecord")]
    public sealed class MessageRecord
    {
        /// <summary>
        /// High, middle or low risk
        /// </summary>
        [XmlIgnore]
        public PayloadTypes.AssessmentLevel? Level;

        /// <summary>
        /// No in the list of explanations
        /// </summary>
        [XmlIgnore]
        public uint? No;

        /// <summary>
        /// What the user chose in the message pop-up
        /// </summary>
        [XmlIgnore]
        public MessageAction? Action;

        /// <summary>
        /// When was the message pop-up displayed
        /// </summary>
        [XmlIgnore]
        public DateTime? Date;

        /// <summary>
        /// Default constructor
        /// </summary>
        public MessageRecord()
        {
            // Every field starts null, so a record read from a file that lacks an attribute keeps
            // that value unknown. The setters below rely on this, because a failed parse leaves
            // the field as it was.
            Level = null;
            No = null;
            Action = null;
            Date = null;
        }

        [XmlAttribute(AttributeName ="level")]
        public string XmlDoNotUseLevel
        {
            get
            {
                if (!Level.HasValue)
                {
                    return null;
                }

                return Level.Value.ToString();
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    Level = null;
                    return;
                }

                PayloadTypes.AssessmentLevel levelValue;
                // This TryParse overload matches the enum member name case-sensitively, the same
                // form the getter writes. Text that does not parse leaves Level unchanged instead
                // of throwing, so one bad attribute does not stop the file from loading.
                if (Enum.TryParse<PayloadTypes.AssessmentLevel>(value, out levelValue))
                {
                    Level = new PayloadTypes.AssessmentLevel?(levelValue);
                    return;
                }
            }
        }

        [XmlAttribute(AttributeName = "no")]
        public string XmlDoNotUseNo
        {
            get
            {
                if (No == null)
                {
                    return null;
                }

                return No.Value.ToString();
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this.No = null;
                    return;
                }

                uint no;
                // uint.TryParse rejects negative numbers, fractions and values above
                // uint.MaxValue, for example "-1" or "4294967296". Any of these keeps No at its
                // earlier value.
                if (uint.TryParse(value, out no))
                {
                    No = no;
                }
            }
        }

        [XmlAttribute(AttributeName = "action")]
        public string XmlDoNotUseAction
        {
            get
            {
                if (Action == null)
                {
                    return null;
                }

                return Action.Value.ToString();
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    Action = null;
                    return;
                }

                MessageAction actionvalue;
                if (Enum.TryParse<MessageAction>(value, out actionvalue))
                {
                    Action = new MessageAction?(actionvalue);
                    return;
                }
            }
        }

        [XmlAttribute(AttributeName = "date")]
        public string XmlDoNotUsedate
        {
            get
            {
                if (!Date.HasValue)
                {
                    return null;
                }

                // The "s" pattern writes year-month-day, a T, then hours, minutes and seconds.
                // Fractions of a second and the time zone kind are dropped, so a round trip can
                // differ by less than one second.
                return Date.Value.ToString("s");
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    Date = null;
                    return;
                }

                DateTime date = DateTime.MinValue;
                if (DateTime.TryParse(value, out date))
                {
                    Date = date;
                }
            }
        }
    }
}
