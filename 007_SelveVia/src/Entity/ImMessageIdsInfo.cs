/*
 * List of 64-bit message ids, created empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace SelveVia.Entity
{
    public class ImMessageIdsInfo
    {
        public List<Int64> Ids { get; set; } = new List<long>();
    }
}
