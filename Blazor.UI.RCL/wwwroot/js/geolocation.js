// Device position for the observatory setup: window.geolocationService.
// Loaded as a plain script: _content/Blazor.UI.RCL/js/geolocation.js
(function () {
    'use strict';

    window.geolocationService = {
        isSupported() {
            return 'geolocation' in navigator;
        },

        // "granted", "denied" or "prompt"; "unsupported" without geolocation.
        async requestPermission() {
            if (!('geolocation' in navigator)) {
                return 'unsupported';
            }
            if (navigator.permissions && navigator.permissions.query) {
                try {
                    const status = await navigator.permissions.query({ name: 'geolocation' });
                    return status.state;
                } catch (err) {
                    // the query is not offered for geolocation here
                }
            }
            return 'prompt';
        },

        // { latitude, longitude, accuracy (m), timestamp (ms) }; rejects with the reason.
        getCurrentPosition() {
            return new Promise((resolve, reject) => {
                if (!('geolocation' in navigator)) {
                    reject(new Error('Geolocation is not supported'));
                    return;
                }
                navigator.geolocation.getCurrentPosition(
                    pos => resolve({
                        latitude: pos.coords.latitude,
                        longitude: pos.coords.longitude,
                        accuracy: pos.coords.accuracy,
                        timestamp: Math.round(pos.timestamp)
                    }),
                    err => reject(new Error(err.message || `Geolocation error ${err.code}`)),
                    { enableHighAccuracy: true, timeout: 15000, maximumAge: 60000 });
            });
        }
    };
})();
