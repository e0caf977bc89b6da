/*
 * Holds a REST API base address as one settable property.
 */
namespace SydaFen.ViewModel.Dto;

public class Cache
{
    public string RestApiUrl { get; set; }
}
