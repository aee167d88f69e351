/*
 * Lets an item report whether it uses a second value and signal when that setting changes.
 */
using System;

namespace PAUIModule.DataBrowser
{
    internal interface IUse2ndValue
    {
        event System.EventHandler Use2ndValueChanged;
        bool Use2ndValue { get; }
    }
}
