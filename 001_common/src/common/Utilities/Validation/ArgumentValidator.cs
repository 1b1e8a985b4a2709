/*
 * Provides guard checks that throw ArgumentNullException for null and ArgumentException for empty,
 * naming the offending parameter. Each one returns the argument unchanged, so it can wrap an
 * assignment inline.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace common.Utilities {
    public static class ArgumentValidator {
        public static T AssertNotNull<T>(T arg, string argumentName) where T : class {
            if (arg == null) {
                throw new ArgumentNullException(argumentName);
            }
            return arg;
        }
        public static IEnumerable<T> AssertNotNullOrEmpty<T>(IEnumerable<T> arg, string argumentName) where T : class {
            if (arg == null) {
                throw new ArgumentNullException(argumentName);
            }
            // Any() begins enumerating the sequence, so a lazily evaluated sequence is started
            // here and again by the caller.
            if (!arg.Any()) {
                throw new ArgumentException($"{argumentName} does not contain any elements", argumentName);
            }
            return arg;
        }
        public static string AssertNotNullOrEmpty(string arg, string argumentName) {
            if (arg == null) {
                throw new ArgumentNullException(argumentName);
            }
            // The null case is already handled above, so this rejects only "". Whitespace-only
            // strings pass.
            if (string.IsNullOrEmpty(arg)) {
                throw new ArgumentException($"{argumentName} is empty", argumentName);
            }
            return arg;
        }
    }
}
