/*
 * Feature detection for the exported animations (own script; no build of the Modernizr library).
 * Sets window.Modernizr with the features the runtime asks for, and puts a class per feature
 * ("csstransforms" or "no-csstransforms", ...) on the html element, as Modernizr does.
 */
(function (window, document) {
    var docElement = document.documentElement;
    var style = document.createElement('div').style;
    var prefixes = ['', 'Webkit', 'Moz', 'ms', 'O'];

    function testProp(name) {
        var ucName = name.charAt(0).toUpperCase() + name.substr(1);
        for (var i = 0; i < prefixes.length; i++) {
            if (style[prefixes[i] ? prefixes[i] + ucName : name] !== undefined)
                return true;
        }
        return false;
    }

    function testMedia(tag, type) {
        var el = document.createElement(tag);
        return !!(el.canPlayType && (type === undefined || el.canPlayType(type).replace(/no/, '')));
    }

    var Modernizr = {
        csstransforms: testProp('transform'),
        csstransitions: testProp('transition'),
        cssanimations: testProp('animationName'),
        opacity: testProp('opacity'),
        canvas: !!document.createElement('canvas').getContext,
        svg: !!(document.createElementNS && document.createElementNS('http://www.w3.org/2000/svg', 'svg').createSVGRect),
        video: testMedia('video'),
        audio: testMedia('audio'),
        touch: ('ontouchstart' in window)
    };

    var classes = [];
    for (var feature in Modernizr) {
        if (Modernizr.hasOwnProperty(feature))
            classes.push((Modernizr[feature] ? '' : 'no-') + feature);
    }
    docElement.className = docElement.className.replace(/(^|\s)no-js(\s|$)/, '$1js$2') + ' ' + classes.join(' ');
    window.Modernizr = Modernizr;
})(window, document);
