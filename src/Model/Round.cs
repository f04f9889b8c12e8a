/*
 * Describes one game round by its Type and up to three optional actions run at its start, at its
 * end and for end-of-round cleanup; the copy constructor and ValueCopy pass each present action
 * through TXMActionBase.CopyAction.
 */
using System;
using garvoVo.Logic.TXM.Model.Actions;

namespace garvoVo.Logic.TXM.Model
{
    [Serializable]
    public class Round
    {
        public Round()
        {
        }

        public Round(Round gameRound)
        {
            // An action that is absent in the source is left null here.
            if (gameRound.BeginRoundAction != null)
            {
                BeginRoundAction = TXMActionBase.CopyAction(gameRound.BeginRoundAction);
            }
            if (gameRound.EndRoundAction != null)
            {
                EndRoundAction = TXMActionBase.CopyAction(gameRound.EndRoundAction);
            }
            if (gameRound.EndRoundCleanUp != null)
            {
                EndRoundCleanUp = TXMActionBase.CopyAction(gameRound.EndRoundCleanUp);
            }
            Type = gameRound.Type;
        }

        public TXMActionBase BeginRoundAction { get; set; }

        public TXMActionBase EndRoundAction { get; set; }

        public TXMActionBase EndRoundCleanUp { get; set; }

        public Int32 Type { get; set; }

        /// <summary>
        /// Unlike the constructor, this writes null into the target for each absent action, so an
        /// action left over from the target's earlier state is not kept.
        /// </summary>
        public void ValueCopy(Round gameRound)
        {
            if (BeginRoundAction != null)
            {
                gameRound.BeginRoundAction = TXMActionBase.CopyAction(BeginRoundAction);
            }
            else
            {
                gameRound.BeginRoundAction = null;
            }
            if (EndRoundAction != null)
            {
                gameRound.EndRoundAction = TXMActionBase.CopyAction(EndRoundAction);
            }
            else
            {
                gameRound.EndRoundAction = null;
            }
            if (EndRoundCleanUp != null)
            {
                gameRound.EndRoundCleanUp = TXMActionBase.CopyAction(EndRoundCleanUp);
            }
            else
            {
                gameRound.EndRoundCleanUp = null;
            }
            gameRound.Type = Type;
        }
    }
}
