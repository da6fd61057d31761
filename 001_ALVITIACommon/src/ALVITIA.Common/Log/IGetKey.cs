/*
 * Lets an object supply a string key through GetKey.
 */
using System;

namespace ALVITIA.Common.Log
{
    public interface IGetKey
    {
        String GetKey();
    }
}
