/*
 * Lists the actions a user can take on a message. XmlSerializer writes each action under its
 * XmlEnum name, so ChangeConnection becomes "change connection" and NoThanks becomes "no thanks".
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace RenveVel.Model.MessageHistory
{
    public enum MessageAction
    {
        [XmlEnum(Name = "reenable")]
        Reenable,
        [XmlEnum(Name = "change connection")]
        ChangeConnection,
        [XmlEnum(Name = "open preference")]
        OpenPreference,
        // Action name of "No thanks"
        [XmlEnum(Name = "no thanks")]
        NoThanks,
        [XmlEnum(Name = "ignore")]
        Ignore,
        [XmlEnum(Name = "ok")]
        OK,
        [XmlEnum(Name = "close")]
        Close,
        [XmlEnum(Name = "dismiss")]
        Dismiss,
        [XmlEnum(Name = "dismiss")]
        Trust,
    }
    
}
