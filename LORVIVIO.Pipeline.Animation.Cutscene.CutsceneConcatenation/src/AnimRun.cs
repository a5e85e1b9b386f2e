/*
 * Holds an animation name and an untyped ArrayList of operations. Both properties hand out and
 * replace the backing fields directly, so callers share the same list.
 */
using System;
using System.Collections;

namespace LORVIVIO.Pipeline.Animation.Cutscene.CutsceneConcatenation
{
    class AnimRun
    {
        private string strAnimName = String.Empty;

        public string AnimName
        {
            get { return strAnimName; }
            set { strAnimName = value; }
        }

        private ArrayList lstOperations = new ArrayList();

        public ArrayList Operations
        {
            get { return lstOperations; }
            set { lstOperations = value; }
        }
    }
}
