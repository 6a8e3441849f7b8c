using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication.ExtendedProtection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ProtectorNet.Cameras.Abstract;

namespace ProtectorNet.CameraIntegration.ValnebexV1
{
    public class ValnebexV1CameraRenderer : ICameraDisplayRenderer
    {
        /// <summary>
        /// Render Integrator View
        /// </summary>
        public RendererOutputType RendererType => RendererOutputType.Url;

        /// <summary>
        /// Gets the maximum cameras per matrix view
        /// </summary>
        public int MaxCamerasPerMatrix => 16;

        /// <summary>
        /// Builds a multi-tenant, multi-integrator matrix url
        /// for cameras belonging to the Integrator
        /// and returns a string that can be sent back to the browser.
        /// </summary>
        /// <param name="integrator"></param>
        /// <param name="cameras">The cameras to display on the client. Note, that the renderer is responsible for
        /// selecting the correct maximum number of cameras per display, and then returning a list of renderings</param>
        public string[] RenderIntegratorsByType(ICameraIntegrator integrator, IEnumerable<ICamera> cameras)
        {
            // 1.0 Split the Cameras into subsets of no greater than MaxCamerasPerMatrix, if
            //  the count of cameras is
            //  less than the number passed in as maxCamerasPerMatrix, then we use the count
            //  of cameras for the grid size. Otherwise, we split the cameras into chunks no
            //  greater than the size of our max cameras per render and return a string array.

            List<List<ICamera>> chunksOfCameras = null;
            var rootUri = GetRoolURI(integrator);

            // Determine chunking pattern if needed.
            var matrixSize = 0;
            chunksOfCameras = SplitCamerasIntoChunks(cameras, (int) integrator.PreferedVideoMatrix, out matrixSize);
            return BuildCameraUriStrings(integrator, chunksOfCameras, rootUri, matrixSize);
        }

        /// <summary>
        /// Builds a series of camera streaming URIs.
        /// </summary>
        /// <param name="integrator">The integrator to the set of cameras</param>
        /// <param name="cameras">List of camera lists to iterate over. Each item in the list will create a url</param>
        /// <param name="rootUri">The root URL</param>
        /// <param name="matrixSize">The total number of cameras to stream</param>
        /// <returns></returns>
        private string[] BuildCameraUriStrings(ICameraIntegrator integrator, List<List<ICamera>> cameras,
            string rootUri, int matrixSize)
        {
            // 2.0 Build the Camera uri with the root.
            var urlSegments = new List<string>();

            foreach (var cameraSegment in cameras)
            {
                var url = $"{rootUri}/integration/generate-index-html?" +
                          $"UserName={Uri.EscapeDataString(integrator.Username ?? "")}&password={Uri.EscapeDataString(integrator.Password ?? "")}";

                // 2.1 Add the Camera URIs
                url += BuildCameraString(cameraSegment, matrixSize);

                urlSegments.Add(url);
            }

            // 2.4 Send it back
            return urlSegments.ToArray();
        }

        /// <summary>
        /// Spllits cameras to arrays
        /// </summary>
        /// <param name="cameras">The cameras</param>
        /// <param name="modifier">(>0) Specifies the maximum cameras in each segment, (0) Specifies the maximum for the video server, and (<0) specifies all cameras.</param>
        /// <param name="matrixSize">Gets the maximum matrix size for the cameras</param>
        /// <returns></returns>
        private List<List<ICamera>> SplitCamerasIntoChunks(IEnumerable<ICamera> cameras, int modifier, out int matrixSize)
        {
            var sortedByMatrixSize = new List<List<ICamera>>();

            // Determine maximum
            if (modifier == 0)
                modifier = MaxCamerasPerMatrix;

            // If specified, limit the matrix size
            matrixSize = modifier > 0
                ? modifier
                : cameras.Count();
                        
            // Max out the matrix at the maximum allowables.
            if (matrixSize > MaxCamerasPerMatrix)
                matrixSize = MaxCamerasPerMatrix;

            // Determine number of chunks
            // If the number of cameras is less than the matrix size, then use a 1 factor, otherwise use a ceiling
            var chunkCount = (cameras.Count() < matrixSize)
                ? 1
                : (int) Math.Ceiling((double) cameras.Count() / matrixSize);

            // Break out the array into chunks.
            for (var ctr = 0; ctr < chunkCount; ctr++)
                sortedByMatrixSize.Add(
                    cameras
                        .Skip(matrixSize * ctr)
                        .Take(matrixSize)
                        .ToList());
             
            return sortedByMatrixSize;
        }

        /// <summary>
        /// Gets the root URI for the request.
        /// Forces use of http if ssl is not explicitly sent.
        /// </summary>
        /// <param name="integrator"></param>
        /// <returns></returns>
        private string GetRoolURI(ICameraIntegrator integrator)
        {
            // Ensure that there is at least http on the call to builder
            return (integrator.Address != null &&
                    !integrator.Address.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) &&
                    !integrator.Address.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase)
                ? "http://"
                : "") + integrator.Address;
        }

        /// <summary>
        /// Builds a camera list for the cameras passed in
        /// </summary>
        /// <param name="cameras">The cameras</param>
        /// <returns></returns>
        private string BuildCameraString(IEnumerable<ICamera> cameras, int matrixSize)
        {
            var ix = 1;
            var cameraString = new StringBuilder();
            foreach (var cam in cameras)
            {

                cameraString.AppendFormat("&LiveDevice{0}={1};{2};1", ix, cam.CameraAddress3, cam.CameraAddress1);
                ix++;
            }

            return cameraString.ToString();
        }
    }
}
