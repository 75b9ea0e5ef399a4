/*
 * Declares two named value kinds without any attached logic.
 */
using DAL;
using System;

namespace FensaRex.Dialoge
{
    public enum ValueType
    {
        IntGroesser1,
        String
    }
}
