// Namespaces that the pages name in a using line and take nothing from.
namespace ExlViewer.Models
{
}

namespace ExelClass
{
}
