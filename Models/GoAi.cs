namespace KidsSafeDesktop.Models;

/// <summary>围棋 AI：提子/自杀/打劫评估 + 地盘偏好。</summary>
public static class GoAi
{
    public static (int Row, int Col)? ChooseMove(GoEngine engine, GameDifficulty difficulty)
    {
        byte aiColor = engine.Turn;
        // The first move of the game always takes the center point.
        if (engine.MoveCount == 0)
            return (4, 4);

        var rng = new Random(Guid.NewGuid().GetHashCode());
        var candidates = new List<(int Row, int Col, double Score)>();
        (int Row, int Col)? passMove = null;

        for (int r = 0; r < GoEngine.Size; r++)
            for (int c = 0; c < GoEngine.Size; c++)
            {
                if (engine.At(r, c) != GoEngine.Empty) continue;
                var sim = engine.Evaluate(r, c, aiColor);
                if (sim.Suicide || sim.Ko) continue;

                // Keeps the first legal point, though it is returned only when no candidate was
                // added, which leaves it null.
                passMove ??= (r, c);

                double s = 0;
                s += sim.Captured * 60;
                if (sim.Captured > 0) s += 30;
                s += sim.OpponentAtari * 12;
                // A self-atari that captures nothing is heavily penalised; otherwise up to 4
                // liberties add 2 each.
                if (sim.OwnLiberties == 1 && sim.Captured == 0) s -= 55;
                else s += Math.Min(sim.OwnLiberties, 4) * 2;

                int friendly = 0, hostile = 0;
                foreach (var (nr, nc) in Neighbors(r, c))
                {
                    byte v = engine.At(nr, nc);
                    if (v == aiColor) friendly++;
                    else if (v != GoEngine.Empty) hostile++;
                }
                s += friendly * 5 + hostile * 6;

                // Manhattan distance from center, so the center gains 6 and a corner (distance 8)
                // loses 2.
                double dist = Math.Abs(r - 4.0) + Math.Abs(c - 4.0);
                s += (6.0 - dist);

                // Random noise shrinks with difficulty: up to 55 on Easy can outweigh a one-stone
                // capture worth 90.
                s += difficulty switch
                {
                    GameDifficulty.Easy => rng.NextDouble() * 55.0,
                    GameDifficulty.Medium => rng.NextDouble() * 16.0,
                    _ => rng.NextDouble() * 5.0
                };

                candidates.Add((r, c, s));
            }

        // Null here means the AI has no legal move and the caller should pass.
        if (candidates.Count == 0)
            return passMove;

        candidates.Sort((a, b) => b.Score.CompareTo(a.Score));
        // The pick comes from the top 6, top 3 or only the best candidate, depending on
        // difficulty.
        int poolSize = difficulty switch
        {
            GameDifficulty.Easy => Math.Min(6, candidates.Count),
            GameDifficulty.Medium => Math.Min(3, candidates.Count),
            _ => 1
        };

        var pick = candidates[rng.Next(poolSize)];
        return (pick.Row, pick.Col);
    }

    private static IEnumerable<(int Row, int Col)> Neighbors(int r, int c)
    {
        if (r > 0) yield return (r - 1, c);
        if (r < GoEngine.Size - 1) yield return (r + 1, c);
        if (c > 0) yield return (r, c - 1);
        if (c < GoEngine.Size - 1) yield return (r, c + 1);
    }
}
