/*
 * String-keyed map of values that API methods fill and replies serialise.
 */
using System;
using System.Collections.Generic;

namespace CompanionLib {
    public class DataDictionary : Dictionary<String, Object> {
        public DataDictionary() : base() {
        }
    }
}
