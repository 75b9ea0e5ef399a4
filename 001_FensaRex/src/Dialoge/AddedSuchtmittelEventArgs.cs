/*
 * Carries a single Suchtmittel instance as the payload of an event.
 */
using DAL;
using System;
using FensaRex.Dialoge;

namespace FensaRex.Dialoge
{
    public class AddedSuchtmittelEventArgs : EventArgs
    {
        public Suchtmittel pg;
        public AddedSuchtmittelEventArgs(Suchtmittel pg)
        {
            this.pg = pg;
        }
    }
}
