/*
 * Abstract local-database base for session models; its GetPrimaryKey throws an exception instead
 * of returning a key.
 */
using System;
using EvsaRix.LocalDB;

namespace EvsaRix.Models.Base
{
    public abstract class ISession : DBModel
    {
        public override string GetPrimaryKey()
        {
            throw new Exception("Call Morgan to fix this");
        }
    }
}
