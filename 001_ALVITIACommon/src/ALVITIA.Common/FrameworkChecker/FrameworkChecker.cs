/*
 * Holds an expected and actual pair of values of one type, and a dependency profile that maps
 * string keys to Version values.
 */
using System;
using System.Collections.Generic;

namespace ALVITIA.Common.FrameworkChecker
{
    internal struct Disparity<T>
    {
        public T Expected { get; set; }
        public T Actual { get; set; }
    }

    /// <summary>
    ///     Профиль зависимостей версии
    /// </summary>
    public class FrameworkVersionProfile : Dictionary<string, Version>
    {
    }
}
