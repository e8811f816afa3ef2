using System.Collections.Generic;

namespace SpecificComponents
{
    //list of the messured angles of one point
    class messureAngleList : List<messureAngle>
    {
    }
}
