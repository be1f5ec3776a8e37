/*
 * Enrollment progress for documents, from NotEnrolled through Enrolling to Enrolled; None = 0 is
 * unset.
 */
namespace Prism.Models {

	public enum DocumentEnrollmentStatus {
		None = 0,
		NotEnrolled = 1,
		Enrolling = 2,
		Enrolled = 3
	}

}
