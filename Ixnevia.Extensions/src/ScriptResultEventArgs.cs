/*
 * Event arguments carrying a script's numeric id and its result object, both fixed at
 * construction.
 */
using System;

namespace Ixnevia.Extensions {
  public class ScriptResultEventArgs : EventArgs {
    public ScriptResultEventArgs(int scriptId, object result) {
      ScriptId = scriptId;
      Result = result;
    }

    public int ScriptId { get; private set; }

    public object Result { get; private set; }
  }
}
