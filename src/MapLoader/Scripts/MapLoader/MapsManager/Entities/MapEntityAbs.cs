/*
 * Empty abstract base that the entity classes derive from, carrying no members.
 */
using Newtonsoft.Json;

public abstract class MapEntityAbs { }
