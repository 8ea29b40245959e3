/*
 * Defines the signature that every handler in AddinEntry's command map matches.
 */
using Evritra.VantageService.Utilities.Contract;
using System;







namespace RenveVel.Entry

{
    public delegate Response CommandHandler(Request request, Action<Response> progressCallback = null);
}
