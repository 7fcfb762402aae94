/*
 * Event types for the quit screen and the app quit menu, all deriving from one channel class. The
 * quit screen events carry the tournament type, the round number and whether the screen was opened
 * in the tree, which is false unless given. The app menu events mark the menu's opening and
 * closing.
 */
using Jalbelio.Events;
using AlraVex;

public class QuitScreenChannel : GameEvent
{
   public class QuitScreenEvent : QuitScreenChannel
   {
      public TournamentType tournamentType;
      public int roundNumber;
      public bool isInTree;

      public QuitScreenEvent(TournamentType tournamentType, int roundNumber, bool isInTree = false)
      {
         this.tournamentType = tournamentType;
         this.roundNumber = roundNumber;
         this.isInTree = isInTree;
      }
   }

   public class QuitScreenOpened : QuitScreenEvent
   {
      public QuitScreenOpened(TournamentType tournamentType, int roundNumber, bool isInTree = false) 
        : base(tournamentType, roundNumber, isInTree)
      {
      }
   }

   public class QuitScreenClosed : QuitScreenEvent
   {
      public QuitScreenClosed(TournamentType tournamentType, int roundNumber, bool isInTree = false) 
        : base(tournamentType, roundNumber, isInTree)
      {
      }
   }

   /// <summary>
   /// Player Quit from Practice/Tournament
   /// </summary>
   public class Quit : QuitScreenEvent
   {
      public Quit(TournamentType tournamentType, int roundNumber, bool isInTree = false)
        : base(tournamentType, roundNumber, isInTree)
      {
      }
   }

   /// <summary>
   /// Payload-free signals, where only the type carries meaning.
   /// </summary>
   public class EnableBackButton : QuitScreenChannel
   {
   }

   public class DisableBackButton : QuitScreenChannel
   {
   }

   public class QuitAppMenuOpened : QuitScreenChannel { }
   public class QuitAppMenuClosed : QuitScreenChannel
   {
        public QuitAppMenuClosed(bool exitingApp)
        {
            this.exitingApp = exitingApp;
        }

        /// <summary>
        /// True when QuitMenuVM had recorded the quit choice at the time the menu closed; it can be
        /// set only from this class or its subclasses.
        /// </summary>
        public bool exitingApp { get; protected set; }
   }
}
