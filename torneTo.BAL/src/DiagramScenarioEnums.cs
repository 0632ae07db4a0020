namespace torneTo.BAL
{
    /// <summary>
    /// Kinds of diagram objects read by the scenario generator.
    /// </summary>
    public enum ObjectType { Shape, Connector }

    /// <summary>
    /// Direction of a connector between two shapes.
    /// </summary>
    public enum ConnectionDirection { None, Unidirectional, Bidirectional }

    /// <summary>
    /// End of a connector that carries the arrow head.
    /// </summary>
    public enum ArrowAssociation { None, Destination, Both }

    /// <summary>
    /// Depth of the generated scenarios: Basic walks each path once, Advanced also covers loops.
    /// </summary>
    public enum ScenarioLevel { Basic, Advanced }

    /// <summary>
    /// Whether a diagram's paths contain a cycle.
    /// </summary>
    public enum ScenarioComplexity { Noncyclic, Cyclic }
}
