namespace Example
{
    static class GamePlayScene
    {
        public static void Build()
        {
        }
    }

    static class GamePlayPrefabs
    {
        public static UnityEngine.GameObject Create(string name) => null;
    }
}
