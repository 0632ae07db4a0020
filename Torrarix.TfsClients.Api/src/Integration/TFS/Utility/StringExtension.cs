/*
 * String helpers for working with a single separator character. GetCountOf counts how often the
 * separator appears. ExtractToken uses that count to check the requested token index, then walks
 * IndexOf from separator to separator to cut out that token. ConvertToArray calls both to fill an
 * ArrayList with every token, each passed through a format string.
 */
using System;
using System.Collections;

namespace Integration.TFS.Utility
{
    public static class StringExtension
    {
        public static Int32 GetCountOf(this String typeString, Char separator)
        {
            Int32 count = 0;
            for (Int32 i = 0; i < typeString.Length; ++i)
            {
                if (typeString[i] == separator)
                {
                    ++count;
                }
            }

            return count;
        }

        public static string ExtractToken(this String typeString, Char separator, Int32 indexToFind)
        {
            if (indexToFind < 0)
            {
                throw new ArgumentException("ExtractToken: IndexToFind must be greater than 0.");
            }

            if (indexToFind > typeString.Length)
            {
                throw new ArgumentException("ExtractToken: IndexToFind must be less than the string length.");
            }

            // A string with n separators holds n + 1 tokens, numbered 0 to n, so any index above
            // the separator count is rejected.
            Int32 countOfSeparator = GetCountOf(typeString, separator);

            if ((countOfSeparator == 0) && (indexToFind > 0))
            {
                throw new ArgumentException(String.Format("No separator found for index '{0}'.", indexToFind));
            }

            if (countOfSeparator < indexToFind)
            {
                throw new ArgumentException(String.Format("Separator count is less than index '{0}'.", indexToFind));
            }
            Int32 i = 0;
            Int32 rangeStart = 0;
            Int32 rangeEnd = -1; //because substring method requires length, not index

            // Example: "a,b,c" with index 1 gives rangeStart 0 and rangeEnd 1 on the first pass,
            // then rangeStart 2 and rangeEnd 3 on the second, which yields Substring(2, 1) = "b".
            while (i <= indexToFind)
            {
                rangeStart = rangeEnd + 1;
                rangeEnd = typeString.IndexOf(separator, rangeStart);
                i++;
            }

            string extracted = String.Empty;

            // The last token has no separator after it, so IndexOf returns -1 and the rest of the
            // string is taken. Index 2 of "a,b,c" starts at 4 and gives "c".
            if (rangeEnd >= 0)
            {
                extracted = typeString.Substring(rangeStart, rangeEnd - rangeStart);
            }
            else
            {
                extracted = typeString.Substring(rangeStart);
            }

            return extracted;
        }


        public static bool ConvertToArray(this String strVal, ArrayList arrList, string format, char separator)
        {
            bool isValidList = false;

            // The list is cleared first, so it is left empty when the method throws or returns
            // false.
            arrList.Clear();

            if (String.IsNullOrEmpty(strVal))
            {
                throw new ArgumentException("ConvertStringToArray: Invalid value");
            }

            Int32 count = GetCountOf(strVal, separator);

            // A non-empty string without any separator returns false and adds nothing, even though
            // it holds one value.
            if (count == 0)
            {
                return isValidList;
            }

            String currVal;

            for (Int32 i = 0; i < count + 1; i++)
            {
                currVal = ExtractToken(strVal, separator, i);

                // Each token goes through string.Format. With format "'{0}'", the input "1;2"
                // gives "'1'" and "'2'" and returns true.
                currVal = string.Format(format, currVal);

                arrList.Add(currVal);
            }

            return true;
        }
    }
}
