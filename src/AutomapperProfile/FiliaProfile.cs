/*
 * An AutoMapper profile whose constructor registers no type maps.
 */
using AutoMapper;

namespace SelroTro.MotoDB.AutomapperProfile
{
    public class FiliaProfile : Profile
    { 
        public FiliaProfile()
        {
        }
    }
}
