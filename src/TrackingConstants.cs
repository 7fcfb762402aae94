/// <summary>
/// Holds constant strings in four nested static classes, Label, Category, Action and GAGEvents, one
/// class for each part of a tracked event that a string fills. Every member is a const string, so
/// its value is compiled into each place that reads it, and a changed value takes effect only where
/// the referencing code is rebuilt. Most entries are plain text, but some are composite format
/// strings with {0} or {1} slots that must be filled, for example by string.Format, before the text
/// is complete, and one entry uses a ##round## token instead. The same text appears in more than
/// one class, and a few times within a single class.
/// </summary>
public static class TrackingConstants {

  /// <summary>
  /// Label values, a mix of plain text and format strings. Several members here have exactly the
  /// same text, so any code that tells labels apart by their string value sees those members as one
  /// label.
  /// </summary>
  public static class Label {
    public const string PRACTICE = "Practice";
    /// <summary>
    /// One-slot format, so formatting it with 2 gives "Round 2". ROUND_X further down has the same
    /// wording but marks the number with a different placeholder.
    /// </summary>
    public const string ROUND = "Round {0}";
    public const string COOLDOWN = "Cooldown";

    /// <summary>
    /// Four payer tiers. Each tier word is also the first word of that tier's three *_BUYS_*
    /// formats below, so changing a tier's text means editing four strings in step.
    /// </summary>
    public const string NON_PAYER_STATUS = "non-payer";
    public const string REGULAR_STATUS = "regular";
    public const string DOLPHIN_STATUS = "dolphin";
    public const string WHALE_STATUS = "whale";

    /// <summary>
    /// One slot after the tier word, so formatting NON_PAYER_BUYS_CURRENCY with "Gold" gives
    /// "non-payer Gold".
    /// </summary>
    public const string NON_PAYER_BUYS_CURRENCY = "non-payer {0}";
    public const string REGULAR_BUYS_CURRENCY = "regular {0}";
    public const string DOLPHIN_BUYS_CURRENCY = "dolphin {0}";
    public const string WHALE_BUYS_CURRENCY = "whale {0}";

    /// <summary>
    /// Two slots, so formatting REGULAR_BUYS_CURRENCY_PACK with "Coins" and 3 gives "regular Coins
    /// 3". With string.Format, passing only one argument makes {1} throw a FormatException.
    /// </summary>
    public const string NON_PAYER_BUYS_CURRENCY_PACK = "non-payer {0} {1}";
    public const string REGULAR_BUYS_CURRENCY_PACK = "regular {0} {1}";
    public const string DOLPHIN_BUYS_CURRENCY_PACK = "dolphin {0} {1}";
    public const string WHALE_BUYS_CURRENCY_PACK = "whale {0} {1}";

    /// <summary>
    /// Each piggy bank format has the same text as the currency pack format for the same tier, so a
    /// finished label does not show which of the two produced it.
    /// </summary>
    public const string NON_PAYER_BUYS_PIGGY_BANK = "non-payer {0} {1}";
    public const string REGULAR_BUYS_PIGGY_BANK = "regular {0} {1}";
    public const string DOLPHIN_BUYS_PIGGY_BANK = "dolphin {0} {1}";
    public const string WHALE_BUYS_PIGGY_BANK = "whale {0} {1}";

    public const string AI_PRESS_NEW_GAME = "AI press new game";
    public const string USER_PRESS_NEW_GAME = "user press new game";

    public const string FB_CONNECT = "FB Connect";
    public const string NO_FB_CONNECT = "No FB Connect";

    public const string YES = "Yes";
    public const string NO = "No";

    /// <summary>
    /// Same text as Action.SLIDE, and formatting either with 1 gives "Slide 1".
    /// </summary>
    public const string SLIDE = "Slide {0}";
    public const string FIRST_GAME = "First Game";
    public const string SECOND_GAME = "Second Game";
    public const string THIRD_GAME = "Third Game";
    public const string FOURTH_GAME = "Fourth Game";
    public const string FIFTH_GAME = "Fifth Game";

    /// <summary>
    /// Fixed text for the count five. X_MAGIC formatted with 5 gives the same string.
    /// </summary>
    public const string FIVE_MAGIC = "5 magic";

    public const string HELP_BUBBLE = "Help bubble";

    public const string OPEN = "Open";

    public const string ON = "On";
    public const string OFF = "Off";

    public const string MOBILE_INTERNET = "Mobile internet";
    public const string WIFI = "Wifi";
    public const string NO_INTERNET = "No internet";

    public const string SPLASH_SCREEN = "Splash screen";
    public const string PLAY = "Play";

    public const string WON_4k_IN_ALL_ROUNDS = "4k all rounds";

    public const string ROUND_150P = "150p";
    public const string ROUND_154P = "154p";

    /// <summary>
    /// Round 3 variants are the base text with " r3" appended, so "150p" becomes "150p r3".
    /// </summary>
    public const string ROUND_3_150P = "150p r3";
    public const string ROUND_3_154P = "154p r3";

    public const string WIN_MAGIC_ROUND = "Win magic round";
    public const string DRAW_WIN = "Draw win";
    public const string FOUNDATION_CARDS = "Foundation cards";
    public const string FIRST_UNDO_IN_ROUND = "First undo in round";

    public const string ACCEPTED = "Accepted";

    public const string REWARDED = "Rewarded";

    public const string MODAL = "Modal";

    public const string TOURNAMENT_TREE = "Tournament tree";

    public const string DEFAULT_ICON = "Default icon";

    public const string CONNECTION_TIME_OUT = "Connection time out";

    public const string AVAILABLE = "Available";
    public const string ACTIVE = "Active";

    public const string CLOSE = "Close";

    /// <summary>
    /// One-slot count format, so 5 gives "5 magic" and 0 gives "0 magic". Neither matches
    /// REACH_ZERO_MAGIC's "Reach 0 magic".
    /// </summary>
    public const string X_MAGIC = "{0} magic";

    public const string PIGGY_BANK = "Piggy bank";

    public const string DIAMONDS = "Diamonds";

    public const string MAGIC = "Magic";

    public const string FOUNDATION = "Foundation";
    public const string MOVE_KING = "Move king";

    public const string UNDO_GAME = "Undo game";

    public const string ROUND_WON = "Round won";
    public const string TOURNAMENT_WON = "Tournament won";
    public const string BONUS_CARDS_SENT = "Bonus cards sent";

    public const string LEADERBOARD = "Leaderboard";

    public const string UNKNOWN = "Unknown";

    public const string REQUESTED = "Requested";

    public const string DENIED = "Denied";

    /// <summary>
    /// The text reads "Page change" and does not follow the member name, so any comparison against
    /// received text must use this value.
    /// </summary>
    public const string PAGE_CHANGED = "Page change";

    public const string ACHIEVEMENTS_FTUE = "Achievements FTUE";

    public const string REACH_ZERO_MAGIC = "Reach 0 magic";

    public const string UNLOCKED = "Unlocked";

    public const string VIA_CIL = "via CIL";

    public const string GLOBAL = "Global";
    public const string LOCAL = "Local";

    public const string CANCEL = "Cancel";
    public const string CONFIRM = "Confirm";

    public const string NEW_ACCOUNT = "New account";
    public const string OLD_ACCOUNT = "Old account";

    /// <summary>
    /// Result words. TIME_OUT contains a space, so it does not equal the text that ToString returns
    /// for WebRequestStatus.TimeOut, which is "TimeOut". SUCCESS and FAILED do match the ToString
    /// text of their WebRequestStatus members.
    /// </summary>
    public const string SUCCESS = "Success";
    public const string FAILED = "Failed";
    public const string TIME_OUT = "Time out";
    public const string FAILED_TO_SHOW = "Failed to show";

    public const string SEND = "Send";

    public const string PRE_MENU_NOTIFICATION = "Pre menu notification";
    public const string ACTIVE_MENU_NOTIFICATION = "Active menu notification";
    public const string PRE_DETAILS = "Pre details";
    public const string ACTIVE_DETAILS = "Active details";
    public const string COMPLETE_DETAILS = "Complete details";
    public const string POST_DETAILS = "Post details";
    public const string ACTIVE_ACTION = "Active action";
    public const string COMING_SOON = "Coming soon";

    public const string OPEN_ACTIVE_POPUP = "Open active popup";
    public const string CLOSE_ACTIVE_POPUP = "Close active popup";
    public const string BUTTON_ACTIVE_POPUP = "Button active popup";

    public const string OPEN_PRE_POPUP = "Open pre popup";
    public const string CLOSE_PRE_POPUP = "Close pre popup";
    public const string BUTTON_PRE_POPUP = "Button pre popup";

    public const string LEADERBOARD_RESET = "Leaderboard reset";

    public const string EVENT_STARTED = "Event started";
    public const string EVENT_ENDING_SOON = "Event ending soon";
    public const string NONE = "None";

    public const string SESSION_EXPIRED = "Session expired";

    public const string SCRAPS = "Scraps";

    public const string UNUSED_SCRAPS = "Unused Scraps";

    public const string HOARDING_SCRAPS = "Hoarding Scraps";

    public const string SELECT = "Select";

    public const string OPEN_LOSE = "Open lose";
    public const string CLOSE_LOSE = "Close lose";
    public const string OPEN_WIN = "Open win";
    public const string REDEAL_WIN = "Redeal win";
    public const string REDEAL_LOSE = "Redeal lose";
    public const string NEW_DEAL_WIN = "New deal win";
    public const string NEW_DEAL_LOSE = "New deal lose";
    public const string NEW_BEST_TIME = "New best time";
    public const string NEW_BEST_SCORE = "New best score";
    public const string MOVE_FOUNDATION = "Move foundation";
    public const string NO_UNDO = "No undo";
    public const string NO_MISTAKES = "No mistakes";
    public const string TIMER = "Timer";
    public const string SINGLE_PLAYER = "Single player";

    public const string MAGIC_BALANCE = "Magic balance";
    public const string LOCAL_MULTIPLAYER = "Local multiplayer";
    public const string MAIN_MENU = "Main menu";

    /// <summary>
    /// Marks the number with a ##round## token rather than a numbered slot. string.Format leaves
    /// that token untouched, so it has to be replaced with a plain text substitution, for example
    /// replacing "##round##" with "2" to get "Round 2".
    /// </summary>
    public const string ROUND_X = "Round ##round##";
    public const string WIN = "Win";
    public const string LOSE = "Lose";

    public const string NEW_BEST_FLOOR = "New best floor";

    public const string NEW_BEST_RANK = "New best rank";

    public const string QUIT = "Quit";

    public const string PURCHASE = "Purchase";
    public const string PURCHASE_FAIL = "Purchase fail";
    public const string PURCHASE_VALIDATION_FAIL = "Purchase validation fail";

    public const string REGISTER = "Register";

    public const string JUST_THE_START = "just the start";
    public const string JUST_THE_END = "just the end";
    public const string CLAIM = "Claim";

    public const string RESHUFFLE = "Reshuffle";
    /// <summary>
    /// One-slot count format like X_MAGIC, so 2 gives "2 reshuffle".
    /// </summary>
    public const string X_RESHUFFLE = "{0} reshuffle";

    public const string EVENT_LABEL = "Event label";

    public const string CHALLENGE_LABEL = "Challenge label";
    public const string CHALLENGE_STARTED = "Challenge started";
    public const string CHALLENGE_FINISHED = "Challenge finished";

    public const string SILENT = "Silent";
    public const string OPEN_ICON = "Open icon";
    public const string OPEN_AUTOMATICALLY = "Open automatically";
    public const string OPEN_GIVE_UP = "Open give up";
    public const string GIVE_UP = "Give up";

    public const string APPS_FLYER = "AppsFlyer";

    public const string LAMP = "Lamp";
    public const string BATTERY = "Battery";
    public const string GENERATOR = "Generator";
    public const string CHARGER = "Charger";

    public const string POWER_LOSS = "Power loss";

    public const string CHECKPOINT = "Checkpoint";

    public const string SEND_TO_BACKGROUND = "Send to background";

    public const string INVENTORY = "Inventory";

    /// <summary>
    /// One-slot count format, so 4 gives "4 parts".
    /// </summary>
    public const string NUMBER_PARTS = "{0} parts";

    /// <summary>
    /// Eight language names plus OTHER. These are English words, not culture codes such as "fr", so
    /// they cannot serve as culture names.
    /// </summary>
    public const string ENGLISH = "English";
    public const string FRENCH = "French";
    public const string GERMAN = "German";
    public const string ITALIAN = "Italian";
    public const string SPANISH = "Spanish";
    public const string KOREAN = "Korean";
    public const string JAPANESE = "Japanese";
    public const string CHINESE = "Chinese";
    public const string OTHER = "Other";

    /// <summary>
    /// One-slot format, so 10 gives "10 cap".
    /// </summary>
    public const string BASEMENT_ITEM_CAP = "{0} cap";

    public const string POINTS_REWARD = "Points reward";

    /// <summary>
    /// One-slot format, so 1 gives "Tier 1".
    /// </summary>
    public const string TIER_X = "Tier {0}";
  }

  /// <summary>
  /// Category values, all plain text with no format slots, so they are used exactly as written.
  /// TOURNAMENT_WON and TOURNAMENT_TREE have the same text as the Label members of the same name.
  /// </summary>
  public static class Category {
    public const string GAME = "Game";
    public const string MAGIC = "Magic";
    public const string ZERO_SHOP = "0 magic shop";
    public const string DEFAULT_SHOP = "Default shop";
    public const string WELCOME_SHOP = "Welcome shop";
    public const string NARROW_LOSS_SHOP = "Narrow loss shop";
    public const string SALE_MAIN = "Sale main";
    public const string SALE_MISSOUT = "Sale missout";
    public const string SESSION = "Session";
    public const string XPROMO = "XPromo";
    public const string FTUE = "FTUE";
    public const string SETTINGS = "Settings";
    public const string TOURNAMENT_START = "Tournament start";
    public const string QUEST = "Quest";
    public const string DEBUG = "Debug";
    public const string COINS_DEFAULT_SHOP = "Coins default shop";
    /// <summary>
    /// The diamond shop names put their words in a different order from the magic shop names, for
    /// example "0 diamonds shop" against ZERO_SHOP's "0 magic shop", so neither can be built from
    /// the other by swapping one word.
    /// </summary>
    public const string DIAMONDS_ZERO_SHOP = "0 diamonds shop";
    public const string DIAMONDS_DEFAULT_SHOP = "Default diamonds shop";
    public const string CONVERT_DURING_ROUND = "Convert diamonds during round";
    public const string NEW_GAME_SHOP = "New game shop";
    public const string LEADERBOARD_REWARD = "Leaderboard reward";
    public const string LEADERBOARD_COOLDOWN = "Leaderboard with cooldown";
    public const string HALL_OF_FAME = "Hall of Fame";
    public const string TOURNAMENT_WON = "Tournament won";
    public const string TOURNAMENT_TREE = "Tournament tree";
    public const string ACHIEVEMENT = "Achievement";
    public const string GIF = "GIF";
    public const string SUM = "Sum";
    public const string SALE_SHOP = "Sale shop";
    public const string RESHUFFLE = "Reshuffle";
    public const string RESHUFFLE_SHOP = "Reshuffle shop";
    public const string MAGIC_IN = "Magic in";
    public const string NOTIFICATION = "Notification";
    public const string RESHUFFLE_IN = "Reshuffle in";
    public const string MENU_SHOP = "Menu shop";
    public const string POWER_SHOP = "Power shop";
    public const string WELCOME_GIFT = "Welcome gift";
    public const string LEADERBOARD = "Leaderboard";
    public const string RESET_LEADERBOARD = "Reset leaderboard";
    public const string MULTIPLIER_SHOP = "Multiplier shop";
    public const string SCRAPS_SHOP = "Scraps shop";
    public const string PURCHASE = "Purchase";
    public const string LOGIN = "Login";
    public const string PICK = "Pick";
    public const string DEV = "Dev";
  }

  /// <summary>
  /// Action values, mostly plain text. Five of them are format strings: AI_MAGIC, REACH_0_CURRENCY,
  /// SLIDE, CONVERTED_CURRENCY and INCENTIVIZED_AD_LIMIT_REACHED.
  /// </summary>
  public static class Action {
    public const string PLAY = "Play";
    public const string OPEN = "Open";
    public const string CLOSE = "Close";
    public const string WIN_4K = "Win 4k";
    public const string WIN_POINTS = "Win points";
    public const string DRAW = "Draw";
    public const string LOSE_4K = "Lose 4k";
    public const string FORFEIT = "Forfeit";
    public const string LOSE_POINTS = "Lose points";
    public const string NARROW_LOSS = "Narrow loss";
    public const string HINT = "Hint";
    public const string AUTO_HINT = "Auto-hint";
    public const string UNDO = "Undo";
    public const string MAGIC = "Magic";
    /// <summary>
    /// One slot, so 3 gives "AI magic 3".
    /// </summary>
    public const string AI_MAGIC = "AI magic {0}";
    /// <summary>
    /// The slot holds the currency word, so "diamonds" gives "Reach 0 diamonds".
    /// Label.REACH_ZERO_MAGIC fixes that word in place instead.
    /// </summary>
    public const string REACH_0_CURRENCY = "Reach 0 {0}";
    public const string PURCHASE = "Purchase";
    public const string PURCHASE_FAIL = "Purchase fail";
    public const string STUCK = "Stuck";
    public const string START = "Start";
    public const string DOWNLOAD = "Download";
    public const string INSTALL = "Install";
    public const string LIKE_US = "Like us";
    public const string RATE_US = "Rate us";
    public const string TUTORIAL = "Tutorial";
    public const string DAILY_FREE = "Daily free";
    public const string SEND_TO_FOUNDATION = "Send to foundation";
    public const string REGISTER = "Register";
    public const string HELP = "Help";
    public const string HELP_BUBBLE = "Help bubble";
    public const string MAIN_MENU = "Main menu";
    public const string TOURNAMENT_WON = "Tournament won";
    public const string TOURNAMENT_LOST = "Tournament lost";
    public const string COOLDOWN = "Cooldown";
    public const string PRACTICE = "Practice";
    public const string ANIMATION = "Animation";
    public const string OPEN_ONLY = "Open only";
    public const string SET = "Set";
    public const string CANCEL = "Cancel";
    /// <summary>
    /// The text ends in "fail" despite the member name, which makes it equal to
    /// Label.PURCHASE_VALIDATION_FAIL and to Action.PURCHASE_FAIL's wording plus "validation".
    /// </summary>
    public const string PURCHASE_VALIDATION_FAILED = "Purchase validation fail";
    public const string SOUND = "Sound";
    public const string CONGRATULATIONS = "Congratulations";
    public const string SLIDE = "Slide {0}";
    public const string SPLASH_SCREEN = "Splash screen";
    public const string CONDITION = "Condition";
    public const string TOURNAMENT_WITHOUT_COOLDOWN = "Tournament without cooldown";
    public const string QUESTS_MODAL = "Quests modal";
    public const string QUIT_MODAL_OPEN = "Quit modal open";
    public const string QUIT_MODAL_CLOSE = "Quit modal close";
    /// <summary>
    /// The text is just "Quit" and does not follow the "Quit modal ..." wording of the two members
    /// above. It equals Label.QUIT.
    /// </summary>
    public const string QUIT_MODAL_QUIT = "Quit";
    public const string QUESTS = "Quests";
    public const string AUTO_WIN = "Auto-win";
    public const string SETTINGS = "Settings";
    public const string SCORE_RULES = "Score rules";
    public const string STATISTICS = "Statistics";
    public const string NEW_GAME = "New game";
    public const string COLLECTION = "Collection";
    public const string CONNECTION_LOST_MODAL = "Connection lost modal";
    public const string GAME = "Game";
    public const string STATS = "Stats";
    public const string SERVER_MAINTENANCE_MODAL = "Server maintenance modal";
    public const string SEND_US_FEEDBACK = "Send us feedback";
    public const string BONUS = "Bonus";
    /// <summary>
    /// Same text as SEND_TO_BACKGROUND later in this class, so both names produce one action
    /// string, and a switch cannot list both as case labels because C# rejects duplicate case
    /// labels.
    /// </summary>
    public const string SEND_BACKGROUND = "Send to background";
    public const string PAUSE_MODAL_OPEN = "Pause modal open";
    public const string PAUSE_MODAL_CLOSE = "Pause modal close";
    public const string PAUSE_MODAL_QUIT = "Pause modal quit";
    public const string PRE_GAME_RIBBON_QUIT = "Pre game ribbon quit";
    public const string LOGIN_FB = "Login FB";
    public const string LOGOUT_FB = "Logout FB";
    /// <summary>
    /// Two slots, so formatting it with 100 and "coins" gives "Convert 100 coins". Both arguments
    /// are required.
    /// </summary>
    public const string CONVERTED_CURRENCY = "Convert {0} {1}";
    public const string DIAMONDS = "Diamonds";
    public const string INCOMPLETE_CONVERT = "Incomplete convert";
    public const string INCENTIVIZED_AD_AVAILABLE = "Incentivized ad available";
    public const string INCENTIVIZED_AD_WATCH = "Incentivized ad watch";
    public const string INCENTIVIZED_AD_REWARDED = "Incentivized ad rewarded";
    /// <summary>
    /// The slot sits in the middle of the text, so "daily" gives "Incentivized ad daily limit".
    /// </summary>
    public const string INCENTIVIZED_AD_LIMIT_REACHED = "Incentivized ad {0} limit";
    public const string PROFILE = "Profile";
    public const string LEADERBOARD = "Leaderboard";
    public const string SHOP_LOAD_FAILED = "Shop load failed";
    public const string SHOP_LOAD_FAILED_CLOSED = "Shop load failed closed";
    public const string NEW_GAME_MAGIC = "New game Magic";
    public const string TAP_FURNITURE = "Tap furniture";
    public const string TAP_BACKGROUND = "Tap background";
    public const string NOTIFICATION_PERMISSION = "Notification permission";
    public const string ZERO_MAGIC_HINT = "0 magic hint";
    public const string MAGIC_HINT = "Magic hint";
    public const string MAGIC_AFTER_HINT = "Magic after hint";
    public const string ACHIEVEMENT = "Achievement";
    public const string ACHIEVEMENTS = "Achievements";
    public const string CONTINUE = "Continue";
    public const string ITEM = "Item";
    public const string SHARE = "Share";
    public const string LOCAL = "Local";
    public const string GLOBAL = "Global";
    public const string CONVERSION = "Conversion";
    public const string LOGIN = "Login";
    public const string LOGIN_CONFIRM = "Login confirm";
    public const string LOGOUT = "Logout";
    public const string LOGOUT_CONFIRM = "Logout confirm";
    public const string ACTIVE_SESSION_MODAL = "Active session modal";
    public const string WEB_REQUEST = "Web request";
    public const string SHUFFLE_DATABASE = "Shuffle database";
    public const string UPDATE_GIFT = "Update gift";
    public const string MENU = "Menu";
    public const string RESHUFFLE = "Reshuffle";
    public const string RESHUFFLE_IN = "Reshuffle in";
    /// <summary>
    /// The text is shorter than the member name suggests, so any code matching received actions
    /// must compare against "Rsh hint" itself.
    /// </summary>
    public const string RESHUFFLE_HINT = "Rsh hint";
    public const string RESHUFFLE_AFTER_HINT = "Rsh after hint";
    public const string FTUE = "FTUE";
    public const string OTHER = "Other";
    public const string HALL_OF_FAME = "Hall of Fame";
    public const string EVENT = "Event";
    public const string WELCOME_GIFT = "Welcome gift";
    public const string AVAILABLE = "Available";
    public const string BATTERY_SAVER = "Battery saver";
    public const string LANGUAGE = "Language";
    public const string SHOP_AFTER_HINT = "Shop after hint";
    public const string COMPLETE = "Complete";
    public const string SHOP = "Shop";
    public const string INVENTORY = "Inventory";
    public const string SEND_TO_BACKGROUND = "Send to background";
    public const string START_OVER = "Start over";
    public const string MODAL = "Modal";
    public const string OPEN_AUTOMATICALLY = "Open automatically";
    public const string OPEN_MANUALLY = "Open manually";
    public const string LOSE_POWER = "Lose power";
    public const string NEW_GAME_RESHUFFLE = "New game Reshuffle";
    public const string ORDER = "Order";
    public const string USEFUL = "Useful";
  }

  /// <summary>
  /// A separate set of event names, all plain text. TOURNAMENT_WON, ROUND_WON and ROUND_USED_UNDO
  /// repeat text from Label, while ROUND_150 and the three entries after it spell out in full what
  /// Label abbreviates, for example "150 points round" against "150p".
  /// </summary>
  public static class GAGEvents {
    public const string TOURNAMENT_WON = "Tournament won";
    public const string ROUND_WON = "Round won";
    public const string TOURNAMENT_12K = "12 kings tournament";
    public const string ROUND_150 = "150 points round";
    public const string ROUND_154 = "154 points round";
    public const string ROUND_3_150 = "150 points round 3";
    public const string ROUND_3_154 = "154 points round 3";
    public const string ROUND_WON_USED_MAGIC = "Use magic win round";
    public const string REMATCH_WON = "Rematch won";
    public const string CARD_FOUNDATION = "Cards sent to foundation";
    public const string USE_MAGIC = "Magic used";
    public const string ROUND_USED_UNDO = "First undo in round";
    public const string QUEST_COMPLETED = "Quest completed";
  }
}
