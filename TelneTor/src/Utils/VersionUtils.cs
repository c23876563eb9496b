/*
 * Compares dotted numeric version strings and turns a JSON message into a MsgVersion, returning
 * null rather than throwing when the message is empty, cannot be parsed or lacks a version.
 */
using TelneTor.Data;
using System;
using ToolManager;

namespace TelneTor.Utils
{
    class VersionUtils
    {
        /// <summary>
        /// Compares segment by segment as integers: "2.10" against "2.9" gives true at the second
        /// segment because 10 &gt; 9. Extra trailing segments are ignored, so "1.2.1" against "1.2"
        /// gives false. A non-numeric segment makes int.Parse throw.
        /// </summary>
        public static bool CheckVersionFirstNew(string first,string second)
        {
            // An empty second returns true even when first is empty as well.
            if(string.IsNullOrEmpty(second)) { return true; }
            if (string.IsNullOrEmpty(first)) { return false; }
            if(first.Equals(second)) { return false; }
            string[] firstSs = first.Split(new char[] { '.' });
            string[] secondSs = second.Split(new char[] { '.' });
            for(int i=0;i<firstSs.Length && i<secondSs.Length;i++)
            {
                int y = int.Parse(firstSs[i]);
                int m = int.Parse(secondSs[i]);
                if (y > m) {
                    return true;
                }
                if (y < m) {
                    return false;
                }
            }
            return false;
        }

        public static MsgVersion CheckVersionNeed(string msgStr)
        {
            if(string.IsNullOrEmpty(msgStr))
            {
                return null;
            }
            MsgVersion entity;
            try
            {
                entity= (MsgVersion)Strings.JsonToObject(msgStr, new MsgVersion());
            }catch(Exception e)
            {
                return null;
            }
            if(entity==null || string.IsNullOrEmpty(entity.version)) { return null; }
            return entity;
        }
    }
}
