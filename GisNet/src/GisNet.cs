/*
 * FeatureScriptState carries the database, drawing, main record and entity that a FeatureScript
 * works on. Subclasses override Main or MainBool, and the Run methods in Module pass the state in.
 * By default, Main does nothing and MainBool returns false.
 */
using System.Runtime.InteropServices;

namespace GisNet {
    public class OutputHook
    {
        public bool BoolResult;
    }

    public class FeatureScriptState
    {
        public FeatureScriptState()
        {
            this.Database = null;
            this.Drawing = null;
            this.MainRecord = -1;
            this.Entity = null;
        }

        public Welvavio.Database.DB Database;

        public Welvavio.Drawing Drawing;

        public int MainRecord;

        public Welvavio.Entities.Entity Entity;
    }

    public class FeatureScript
    {
        public FeatureScript()
        {
        }

        public virtual void Main(FeatureScriptState state)
        {
        }

        /// <summary>
        /// U1 marshals the result as a single byte for native callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool MainBool(FeatureScriptState state)
        {
            return false;
        }
    }
}
