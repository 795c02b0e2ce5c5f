namespace Zenvatix.Matter.Control.Clusters.ScenesManagement
{
    /// <summary>
    /// Servers as the return type for the get scene info command.
    /// </summary>
    public class SceneInfo
    {
        /// <summary>
        /// Constructor for scene info.
        /// </summary>
        /// <param name="sceneCount">Number of scenes in the Scene Table.</param>
        /// <param name="currentScene">Scene ID in the Scene Table that corresponded to the current state of the server.</param>
        /// <param name="currentGroup">Group ID of the Scene Table entry that corresponded to the current state of the server.</param>
        /// <param name="sceneValid">If true, the Scene Table entry corresponding to the current scene state is valid. Otherwise the Scene Table entry is part of a multicast send, i.e. not valid until response is received.</param>
        /// <param name="remainingCapacity">Number of scenes that can be added to the Scene Table.</param>
        public SceneInfo(byte sceneCount, byte currentScene, byte currentGroup, bool sceneValid, byte remainingCapacity)
        {
            this.SceneCount = sceneCount;
            this.CurrentScene = currentScene;
            this.CurrentGroup = currentGroup;
            this.SceneValid = sceneValid;
            this.RemainingCapacity = remainingCapacity;
        }

        /// <summary>
        /// Number of scenes in the Scene Table.
        /// </summary>
        public byte SceneCount { get; set; }

        /// <summary>
        /// Scene ID in the Scene Table that corresponded to the current state of
        /// the server.
        /// </summary>
        public byte CurrentScene { get; set; }

        /// <summary>
        /// Group ID of the Scene Table entry that corresponded to the current
        /// state of the server.
        /// </summary>
        public byte CurrentGroup { get; set; }

        /// <summary>
        /// If true, the Scene Table entry corresponding to the current scene state
        /// is valid.
        /// Otherwise the Scene Table entry is part of a multicast send,i.e. not
        /// valid until response is received.
        /// </summary>
        public bool SceneValid { get; set; }

        /// <summary>
        /// Number of scenes that can be added to the Scene Table.
        /// </summary>
        public byte RemainingCapacity { get; set; }
    }
}
