namespace CommonLib.XSD
{
    /// <summary>
    /// Путь узла в дереве (через обратную косую черту, как TreeNode.FullPath) и сколько раз
    /// повторяется этот элемент.
    /// </summary>
    public class MultiTag
    {
        public string Path { get; set; }
        public int Count { get; set; }

        /// <summary>
        /// Количество повторов для пути treeFullPath, 0 если его нет в списке.
        /// </summary>
        public static int Contains(string treeFullPath, MultiTag[] tags)
        {
            foreach (MultiTag t in tags)
                if (t.Path == treeFullPath)
                    return t.Count;
            return 0;
        }
    }
}
