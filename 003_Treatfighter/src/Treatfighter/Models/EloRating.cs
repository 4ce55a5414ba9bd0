using System;

namespace Treatfighter.Models
{
    /// <summary>
    /// The Elo update of two ratings after a match, with the K factor from the configuration
    /// value ELOKFactor. Scores are 1 for a win, 0.5 for a draw and 0 for a loss.
    /// </summary>
    public class EloRating
    {
        private readonly double ratingA, ratingB, scoreA, scoreB;

        public EloRating(int ratingA, int ratingB, float scoreA, float scoreB)
        {
            this.ratingA = ratingA;
            this.ratingB = ratingB;
            this.scoreA = scoreA;
            this.scoreB = scoreB;
        }

        public double[] GetNewRatings()
        {
            double k = TreatfighterGame.StateInternal.GetConfigurationValue<int>("ELOKFactor");
            double expectedA = 1 / (1 + Math.Pow(10, (ratingB - ratingA) / 400));
            double expectedB = 1 - expectedA;
            return new[] { ratingA + k * (scoreA - expectedA), ratingB + k * (scoreB - expectedB) };
        }
    }
}
