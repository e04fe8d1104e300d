/*
 * Searches Resources paths by brute force. Starting from the goal path, it generates lowercase
 * names of up to six letters. For each name that passes a repeated-letter filter, it recurses into
 * goal/name and logs any path where Resources.LoadAll returns assets. The letter slots are
 * instance fields advanced like an odometer, and each recursion uses a fresh GameCrawler so the
 * counters do not collide.
 */
using System.Collections.Generic;

using UnityEngine;

namespace _7DaysToDie_ExtraMod
{
    public class GameCrawler<T>
    {
        public string goal = "";

        public static int strLength = 10;
        /// <summary>
        /// Repeated-letter cutoff. With 3, a name starting "aaa" is rejected, but "baaab" passes;
        /// after a letter change the count restarts at 0, so four equal letters in a row are needed
        /// there.
        /// </summary>
        public static int antiDoubles = 3;
        /// <summary>
        /// The number of slots, counting from b, that start at 'a' (97) instead of the empty value
        /// 96. This sets the minimum name length; for example, 5 makes the first name "aaaaa".
        /// </summary>
        public static int startingLetters = 5;

        public GameCrawler(string str = "")
        {
            goal = str;
        }

        public List<string> CreateCrawler()
        {
            List<string> paths = new List<string>();
            StartCrawling(0, ref paths);
            return paths;
        }

        public int a;
        public int b;
        public int c;
        public int d;
        public int e;
        public int f;

        public int ENDNUMBER;

        /// <summary>
        /// The carry step of the odometer. When a slot passes 'z', it wraps to 'a' (not to the
        /// empty 96) and increments the next slot, then returns true so the &amp;&amp; chain
        /// carries on into higher slots.
        /// </summary>
        public bool NextInt(ref int a, ref int b)
        {
            if (a > ('z')) { a = 'a'; b += 1; return true; }
            return false;
        }

        public void addChar(int c, ref string str)
        {
            // Values below 97 mean an empty slot and add no letter, which is how shorter names are
            // built.
            if (c >= 97)
            {
                str += ((char)c).ToString();
            }
        }

        public bool StartCrawling(int reitteration, ref List<string> paths)
        {
            var assets = Resources.LoadAll(goal);
            // A path that loads nothing returns false right away, so the search only goes deeper
            // under paths that hold assets.
            if (assets == null || assets.Length == 0)
            {
                return false;
            } 
            
            
            a = 96;
            b = 96;
            c = 96;
            d = 96;
            e = 96;
            f = 96;

            if (startingLetters > 1)
            {
                b = 97;
            }

            if (startingLetters > 2)
            {
                c = 97;
            }

            if (startingLetters > 3)
            {
                d = 97;
            }

            if (startingLetters > 4)
            {
                e = 97;
            }

            if (startingLetters > 5)
            {
                f = 97;
            }

            int tot = 0;
            while (true)
            {
                tot++;
                // Advancing slot a and carrying upward produces the next name; for example,
                // "zzzzz" with f empty rolls over to "aaaaaa". The loop exits only when a carry
                // goes through all six slots into ENDNUMBER.
                a++;
                bool EXITTHEBLOODLOOP =
                NextInt(ref a, ref b) &&
                NextInt(ref b, ref c) &&
                NextInt(ref c, ref d) &&
                NextInt(ref d, ref e) &&
                NextInt(ref e, ref f) &&
                NextInt(ref f, ref ENDNUMBER);
                if (EXITTHEBLOODLOOP)
                {
                    break;
                }

                string compiledstring = "";
                addChar(a, ref compiledstring);
                addChar(b, ref compiledstring);
                addChar(c, ref compiledstring);
                addChar(d, ref compiledstring);
                addChar(e, ref compiledstring);
                addChar(f, ref compiledstring);

                List<int> list = new List<int>(6) { a, b, c, d, e, f };
                int num = 0;
                int oldnum = a;
                bool found = false;
                foreach (var item in list)
                {
                    if (item == 96)
                    {
                        break;
                    }

                    if (item == oldnum)
                    {
                        num++;
                        if (num >= antiDoubles)
                        {
                            found = true;
                            break;
                        }
                        continue;
                    }
                    oldnum = item;
                    num = 0;
                }

                if (!found)
                {
                    string rslt = goal + "/" + compiledstring;
                    // Recurses with a new crawler on the longer path. Each accepted name therefore
                    // starts a full sub-search, which finishes quickly when that path loads
                    // nothing.
                    bool hasAssets = new GameCrawler<T>(rslt).StartCrawling(reitteration + 1, ref paths);

                    if (hasAssets)
                    {
                        Core.logger.Msg($"Crawler Found : {rslt}");
                        paths.Add(rslt);
                        // Sleeps on the calling thread for 50 ms after every hit.
                        System.Threading.Thread.Sleep(50);
                    }

                    // Logs the current path roughly every 500 iterations as a progress marker. tot
                    // is reset only on names that pass the filter.
                    if (tot > 500)
                    {
                        Core.logger.Msg(goal + "/" + compiledstring);
                        tot = 0;
                    }
                }
            }

            return true;
        }
    }
}
