namespace RoboRancher {
  /// <summary>
  /// The main class.
  /// </summary>
  static class Program {
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static void Main(string[] args) {
      // Disposing the game after Run returns releases its graphics resources.
      using (GameLogic game = new GameLogic())
        game.Run();
    }
  }
}
