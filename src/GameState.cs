/*
 * Game states, starting with Menu, which is the zero default value.
 */
namespace RoboRancher {
  public enum GameState {
    Menu,
    Help,
    Running,
    GameOver,
  }//enum
}
