/*
 * Two delegate signatures: one takes an int type, the other a list of int indexes.
 */
using System.Collections.Generic;

namespace jaltatro.CommonWindow.Question
{
    public delegate void StopAnswerActionHandler(int type);

    public delegate void StudentSubMitActionHandler(List<int> lstIndex);
}
