namespace controllers
{
    /// <summary>
    /// Base of the controllers (AppController, GameController, ParticleController): each is advanced by its owner once a step.
    /// </summary>
    public abstract class Controller
    {
        /// <summary>
        /// dt need not be a frame time: GameController.StabilizeGame passes 100 to fast-forward.
        /// </summary>
        public abstract void AdvanceTime(float dt);
    }
}
