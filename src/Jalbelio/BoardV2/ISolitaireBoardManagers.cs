/*
 * Contract that supplies a board's move listeners and move validators as lists, and a Release
 * method.
 */
using System.Collections.Generic;

namespace Jalbelio.BoardV2
{
    public interface ISolitaireBoardManagers
    {
        List<IMoveCallbackListener> GetMoveListeners();

        List<IMoveValidator> GetMoveValidators();

        void Release();
    }
}
