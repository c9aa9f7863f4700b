// Named by `using StructTypes;` in Entity.cs and Structure.cs; the namespace holds no types.
namespace StructTypes {}
